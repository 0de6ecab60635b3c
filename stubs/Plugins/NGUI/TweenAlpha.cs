// Stand-in for NGUI's TweenAlpha: tweens the alpha of the object's widget or panel (else its renderer's material colour).
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            if (rect != null)
            {
                return rect.alphaValue;
            }
            Renderer r = GetComponent<Renderer>();
            return r != null ? r.material.color.a : 1f;
        }
        set
        {
            UIRect rect = GetComponent<UIRect>();
            if (rect != null)
            {
                rect.alphaValue = value;
                return;
            }
            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                Color c = r.material.color;
                c.a = value;
                r.material.color = c;
            }
        }
    }

    protected override void OnUpdate(float factor)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha t = Begin<TweenAlpha>(go, duration);
        t.from = t.value;
        t.to = alpha;
        return t;
    }
}
