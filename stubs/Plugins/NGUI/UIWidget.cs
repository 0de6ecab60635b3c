// Stand-in for NGUI's UIWidget: keeps colour, alpha and size; refills its geometry (OnFill) when changed under a panel, nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    protected bool mChanged = true;

    public Color color
    {
        get { return mColor; }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = Mathf.Clamp01(value); }
    }

    internal override float alphaValue
    {
        get { return alpha; }
        set { alpha = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value; MarkAsChanged(); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; MarkAsChanged(); }
    }

    public virtual Vector4 drawingUVs
    {
        get { return new Vector4(0f, 0f, 1f, 1f); }
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    // Snaps the widget to whole units.
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
        MarkAsChanged();
    }

    // The geometry of the last fill (what NGUI's panel would draw).
    [System.NonSerialized] public UIGeometry geometry;

    // Geometry hook: asked for the widget's vertices when it changed, as a panel's redraw does.
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }

    protected virtual void OnUpdate()
    {
    }

    private void Update()
    {
        OnUpdate();
        // A panel above the widget refills its geometry when the widget changed; nothing is drawn.
        if (mChanged && NGUITools.FindInParents<UIPanel>(transform) != null)
        {
            geometry = new UIGeometry();
            OnFill(geometry.verts, geometry.uvs, geometry.cols);
        }
        mChanged = false;
    }
}

public class UIGeometry
{
    public BetterList<Vector3> verts = new BetterList<Vector3>();
    public BetterList<Vector2> uvs = new BetterList<Vector2>();
    public BetterList<Color32> cols = new BetterList<Color32>();
}
