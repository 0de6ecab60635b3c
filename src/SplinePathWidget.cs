/*
 * An NGUI sprite that draws the attached CurvySpline as a strip of quads extending SplineHalfWidth
 * to each side of the curve. In the editor it rebuilds whenever the spline reports a refresh.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(CurvySpline))]
public class SplinePathWidget : UISprite {
    private CurvySpline _spline;

    public CurvySpline Spline { get { return _spline ?? (_spline = this.GetComponent<CurvySpline>()); } }

    public float SplineStep = 1f;
    public float SplineHalfWidth = 25f;

    /// <summary>
    /// Outside play mode only, a refreshed spline clears its flag and marks the widget changed, so
    /// NGUI calls OnFill again.
    /// </summary>
    protected override void OnUpdate() {
        base.OnUpdate();
        if (Application.isPlaying) {
            return;
        }

        if (!Spline.Refreshed) {
            return;
        }
        Spline.Refreshed = false;
        MarkAsChanged();
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) {
        Texture tex = mainTexture;
        if (tex != null) {
            // Looks up the atlas sprite by name and stops drawing if the atlas has none.
            if (mSprite == null) {
                mSprite = atlas.GetSprite(spriteName);
            }
            if (mSprite == null) {
                return;
            }
            mOuterUV.Set((float)mSprite.x, (float)mSprite.y, (float)mSprite.width, (float)mSprite.height);
            mInnerUV.Set((float)(mSprite.x + mSprite.borderLeft), (float)(mSprite.y + mSprite.borderTop), (float)(mSprite.width - mSprite.borderLeft - mSprite.borderRight), (float)(mSprite.height - mSprite.borderBottom - mSprite.borderTop));
            mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
            mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
        }
        Vector4 drawingUvs = drawingUVs;
        var t = 0f;
        var current = 1;
        Color c = color;
        c.a = finalAlpha;
        // The step is at least 0.01 and is then scaled by the x scale of the first UIRoot.
        var step = Mathf.Max(.01f, SplineStep);
        step *= UIRoot.list[0].transform.localScale.x;

        var p1 = Vector3.zero;
        var r1 = Vector3.zero;
        var firstStep = true;

        while (t < 1f) {
            // MoveBy advances t and current by one step along the spline with clamping, and each
            // returned point is converted into this widget's local space.
            var p0 = Spline.MoveBy(ref t, ref current, step, CurvyClamping.Clamp);
            p0 = cachedTransform.InverseTransformPoint(p0);
            var tangent = Spline.GetTangent(t);
            // This vector is perpendicular to the tangent in the XY plane and offsets both edges
            // by SplineHalfWidth, so a half width of 25 gives a strip 50 wide.
            var rotate = Vector3.Cross(Vector3.back, tangent).normalized;

            if (firstStep) {
                // The first quad is a stub one unit long along the tangent. Each later quad joins
                // the previous point's edges to the current ones, so neighbouring quads share
                // edges.
                verts.Add(p0 - rotate * SplineHalfWidth);
                verts.Add(p0 - rotate * SplineHalfWidth + tangent * 1f);
                verts.Add(p0 + rotate * SplineHalfWidth + tangent * 1f);
                verts.Add(p0 + rotate * SplineHalfWidth);
                firstStep = false;
                p1 = p0;
                r1 = rotate;
            } else {
                verts.Add(p1 - r1 * SplineHalfWidth);
                verts.Add(p0 - rotate * SplineHalfWidth);
                verts.Add(p0 + rotate * SplineHalfWidth);
                verts.Add(p1 + r1 * SplineHalfWidth);
                p1 = p0;
                r1 = rotate;
            }

            // Each quad maps its first two corners to the drawing UVs' (x, y) and its last two to
            // (z, w).
            uvs.Add(new Vector2(drawingUvs.x, drawingUvs.y));
            uvs.Add(new Vector2(drawingUvs.x, drawingUvs.y));
            uvs.Add(new Vector2(drawingUvs.z, drawingUvs.w));
            uvs.Add(new Vector2(drawingUvs.z, drawingUvs.w));
            // Vertex colours carry the widget's final alpha and are premultiplied when the atlas
            // uses premultiplied alpha.
            Color32 col = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
            cols.Add(col);
            cols.Add(col);
            cols.Add(col);
            cols.Add(col);
        }
    }
}
