/*
 * A button that opens TargetPanel unless a saved "happy" flag is set. When the flag is set, it
 * hides its parent object a frame after enable and ignores clicks.
 */
using I2.Loc;
using UnityEngine;

public class nGuiRemoveAds : MonoBehaviour
{
    public UIPanel TargetPanel;
    public UIPanel ThisPanel;
    public UISprite Sprite;
    public BralatraDonate Donate;
    private bool noads;

    void OnEnable()
    {
        var safe = new SafeNS("BRALATRA_Obj2");
        bool retVal;
        noads = safe.Get<bool>("happy",out retVal);
        if (!retVal)
            noads = false;
        if (noads)
        {
            Sprite.alpha = 0;
            StartCoroutine("Hide");
        }
        else
        {
            Sprite.alpha = 1;
        }
    }

    System.Collections.IEnumerator Hide()
    {
        yield return new WaitForEndOfFrame();
        Sprite.transform.parent.gameObject.Hide();
        Sprite.alpha = 1;
    }

    void OnClick()
    {
        if (noads) return;
        // Donate is given this panel so it knows where to go back to.
        Donate.LastPanel = ThisPanel;
        ThisPanel.Hide();
        TargetPanel.Show();
    }
}
