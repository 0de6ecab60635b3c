// Stand-in for NGUI's UIButtonScale: scales the target up while pressed and back on release.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;

    private bool mStarted;
    private Vector3 mScale;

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
            mScale = t.localScale;
        }
        TweenScale.Begin(t.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale);
    }
}
