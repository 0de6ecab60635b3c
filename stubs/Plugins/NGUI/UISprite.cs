// Stand-in for NGUI's UISprite: a named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] protected UIAtlas mAtlas;
    [SerializeField] protected string mSpriteName;
    protected UISpriteData mSprite;
    protected Rect mInnerUV;
    protected Rect mOuterUV;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; mSprite = null; MarkAsChanged(); }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; mSprite = null; MarkAsChanged(); }
    }

    public Texture mainTexture
    {
        get { return mAtlas != null ? mAtlas.texture : null; }
    }

    /// <summary>
    /// mOuterUV is never set in this stub, so this stays all zero, while NGUI returns the sprite's
    /// rectangle in texture coordinates.
    /// </summary>
    public override Vector4 drawingUVs
    {
        get { return new Vector4(mOuterUV.xMin, mOuterUV.yMin, mOuterUV.xMax, mOuterUV.yMax); }
    }

    // Sizes the widget to its sprite's pixels.
    public override void MakePixelPerfect()
    {
        if (mSprite == null && mAtlas != null)
        {
            mSprite = mAtlas.GetSprite(mSpriteName);
        }
        if (mSprite != null)
        {
            mWidth = mSprite.width;
            mHeight = mSprite.height;
        }
        base.MakePixelPerfect();
    }
}
