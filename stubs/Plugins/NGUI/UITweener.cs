// Stand-in for NGUI's UITweener: moves a value from `from` to `to` over `duration` in the frame loop while enabled.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public GameObject eventReceiver;
    public string callWhenFinished;

    private bool mStarted;
    private float mWait;
    private float mFactor;
    private float mDirection = 1f;

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    private void Update()
    {
        float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        // Here the first frame only starts the delay and never advances the factor, while NGUI
        // already advances on that frame when the delay is zero.
        if (!mStarted)
        {
            mStarted = true;
            mWait = delay;
            return;
        }
        if (mWait > 0f)
        {
            mWait -= dt;
            if (mWait > 0f)
            {
                return;
            }
            dt = -mWait;
            mWait = 0f;
        }
        mFactor += (duration > 0f ? dt / duration : 1f) * mDirection;
        bool finished = false;
        if (style == Style.Loop)
        {
            mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 2f - mFactor;
                mDirection = -1f;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mDirection = 1f;
            }
        }
        else if (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f)
        {
            mFactor = Mathf.Clamp01(mFactor);
            finished = true;
        }
        Sample(mFactor);
        if (finished)
        {
            // Disabled first, so a callback may start the tween again.
            enabled = false;
            EventDelegate.Execute(onFinished);
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                // No argument is sent here, while NGUI passes the tweener itself to the receiver.
                eventReceiver.SendMessage(callWhenFinished, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void Sample(float factor)
    {
        float f = factor;
        // Quadratic curves here, while NGUI's easing uses sine curves, so values partway through a
        // tween differ from the real ones.
        if (method == Method.EaseIn)
        {
            f = f * f;
        }
        else if (method == Method.EaseOut)
        {
            f = 1f - (1f - f) * (1f - f);
        }
        else if (method == Method.EaseInOut)
        {
            f = f < 0.5f ? 2f * f * f : 1f - 2f * (1f - f) * (1f - f);
        }
        OnUpdate(f);
    }

    protected abstract void OnUpdate(float factor);

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor);
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Set(onFinished, del);
    }

    // Gets or adds the tween on go and restarts it forward from the beginning; the caller sets from/to.
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T t = go.GetComponent<T>();
        if (t == null)
        {
            t = go.AddComponent<T>();
        }
        t.mStarted = false;
        t.mFactor = 0f;
        t.mDirection = 1f;
        t.duration = duration;
        t.style = Style.Once;
        t.eventReceiver = null;
        t.callWhenFinished = null;
        t.enabled = true;
        return t;
    }
}
