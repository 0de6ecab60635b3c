/*
 * Opens a door on load and swings it shut with a one-second rotation tween when Close is called.
 */
using UnityEngine;

public class RunnerFinishDoor : MonoBehaviour
{
    private Transform _door;

    private void Awake()
    {
        this._door = this.transform;
        // The door starts rotated -145 degrees around z, i.e. open.
        this._door.localRotation = Quaternion.Euler(0f, 0f, -145f);
    }

    public void Close()
    {
        // NGUI tweens the rotation back to zero over one second.
        TweenRotation.Begin(this.gameObject, 1f, Quaternion.Euler(0f, 0f, 0f));
    }
}
