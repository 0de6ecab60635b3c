// Stand-in for NGUI's UIButtonOffset: moves the target by an offset while pressed and back on release.
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 pressed = new Vector3(2f, -2f, 0f);
    public float duration = 0.2f;

    private bool mStarted;
    private Vector3 mPos;

    private void OnPress(bool isPressed)
    {
        if (!enabled)
        {
            return;
        }
        Transform t = tweenTarget != null ? tweenTarget : transform;
        if (!mStarted)
        {
            mStarted = true;
            mPos = t.localPosition;
        }
        TweenPosition.Begin(t.gameObject, duration, isPressed ? mPos + pressed : mPos);
    }
}
