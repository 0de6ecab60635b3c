// Stand-in for NGUI's NGUIMath: widget bounds and texture coordinates.
using UnityEngine;

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return WidgetBounds(trans, null);
    }

    // Bounds of the active widgets under root, in world space, or in relativeTo's local space if given.
    internal static Bounds WidgetBounds(Transform root, Transform relativeTo)
    {
        bool any = false;
        Bounds b = new Bounds(relativeTo == null ? root.position : Vector3.zero, Vector3.zero);
        foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled)
            {
                continue;
            }
            Transform t = w.transform;
            float hw = w.width * 0.5f;
            float hh = w.height * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = t.TransformPoint(new Vector3(i < 2 ? -hw : hw, i % 2 == 0 ? -hh : hh, 0f));
                if (relativeTo != null)
                {
                    p = relativeTo.InverseTransformPoint(p);
                }
                if (!any)
                {
                    b = new Bounds(p, Vector3.zero);
                    any = true;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        return b;
    }

    // Pixel rect (y down from the top) to UV rect (y up from the bottom).
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
    }
}
