// Stand-in for NGUI's UIPanel: alpha for the widgets below it and an optional clip region.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] protected float mAlpha = 1f;
    [SerializeField] protected Vector4 mClipRegion;
    // Moves with the scroll position so the clip region stays in place while the panel moves.
    [SerializeField] internal Vector2 clipOffset;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    internal override float alphaValue
    {
        get { return alpha; }
        set { alpha = value; }
    }

    // Clip region: center x, y and size z, w; a zero size means no clipping.
    public Vector4 baseClipRegion
    {
        get { return mClipRegion; }
        set { mClipRegion = value; }
    }

    public float width
    {
        get { return GetViewSize().x; }
    }

    internal bool clipped
    {
        get { return mClipRegion.z > 0f && mClipRegion.w > 0f; }
    }

    // The visible area in the panel's units: the clip size, else the screen in UI units.
    public Vector2 GetViewSize()
    {
        if (clipped)
        {
            return new Vector2(mClipRegion.z, mClipRegion.w);
        }
        UIRoot root = NGUITools.FindInParents<UIRoot>(transform);
        float adj = root != null ? root.pixelSizeAdjustment : 1f;
        return new Vector2(Screen.width * adj, Screen.height * adj);
    }
}
