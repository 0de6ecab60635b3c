// Stand-in for NGUI's UIRect: common base of widgets and panels (cached object, alpha through the parents).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    internal abstract float alphaValue { get; set; }

    // Own alpha times the alpha of the nearest widget or panel above.
    public float finalAlpha
    {
        get
        {
            UIRect p = transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent) : null;
            return p != null ? alphaValue * p.finalAlpha : alphaValue;
        }
    }
}
