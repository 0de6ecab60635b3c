/*
 * On pause, sends OnClick to this object unless comics are running or timeScale is below 0.9.
 */
using UnityEngine;

public class nGuiOnPause : MonoBehaviour
{
    // ReSharper disable once UnusedMember.Local
    private void OnApplicationPause(bool pauseStatus)
    {
        if(nGuiComics.ComicsRunning || Time.timeScale < 0.9f)
            return;
        if(pauseStatus)
            SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
}
