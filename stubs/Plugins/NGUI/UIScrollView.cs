// Stand-in for NGUI's UIScrollView: scrolls the panel's content. The host drags it by sending
// OnDrag(Vector2 delta) and ends the drag with OnPress(false), as a touch on the view would.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragFinished();

    public OnDragFinished onDragFinished;
    public bool restrictWithinPanel = true;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    // Moves the content by delta while the clip region stays where it is.
    private void MoveRelative(Vector3 delta)
    {
        transform.localPosition += delta;
        UIPanel p = panel;
        if (p != null)
        {
            p.clipOffset -= (Vector2)delta;
        }
    }

    private void OnDrag(Vector2 delta)
    {
        MoveRelative(delta);
    }

    private void OnPress(bool pressed)
    {
        if (pressed)
        {
            return;
        }
        if (onDragFinished != null)
        {
            onDragFinished();
        }
        if (restrictWithinPanel)
        {
            RestrictWithinBounds();
        }
    }

    // The visible rectangle in the panel's local space: (min x, min y, max x, max y).
    private Vector4 View(out Bounds content)
    {
        UIPanel p = panel;
        content = NGUIMath.WidgetBounds(transform, transform);
        Vector2 size = p.GetViewSize();
        Vector2 c = p.clipped ? new Vector2(p.baseClipRegion.x, p.baseClipRegion.y) + p.clipOffset : p.clipOffset;
        return new Vector4(c.x - size.x * 0.5f, c.y - size.y * 0.5f, c.x + size.x * 0.5f, c.y + size.y * 0.5f);
    }

    // Springs the content back so it covers the view (or starts at its top left when smaller).
    private void RestrictWithinBounds()
    {
        Bounds b;
        Vector4 v = View(out b);
        float dx = Constrain(b.min.x, b.max.x, v.x, v.z, true);
        float dy = Constrain(b.min.y, b.max.y, v.y, v.w, false);
        if (dx != 0f || dy != 0f)
        {
            SpringPanel.Begin(gameObject, transform.localPosition + new Vector3(dx, dy, 0f), 13f);
        }
    }

    private static float Constrain(float min, float max, float viewMin, float viewMax, bool alignMin)
    {
        if (max - min <= viewMax - viewMin)
        {
            return alignMin ? viewMin - min : viewMax - max;
        }
        if (min > viewMin)
        {
            return viewMin - min;
        }
        return max < viewMax ? viewMax - max : 0f;
    }

    // Places the content so x (0 left .. 1 right) and y (0 top .. 1 bottom) of its overflow is scrolled.
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        Bounds b;
        Vector4 v = View(out b);
        float w = v.z - v.x;
        float h = v.w - v.y;
        float left = b.min.x + Mathf.Max(0f, b.size.x - w) * x;
        float top = b.max.y - Mathf.Max(0f, b.size.y - h) * y;
        MoveRelative(new Vector3(v.x - left, v.w - top, 0f));
    }

    public void ResetPosition()
    {
        SetDragAmount(0f, 0f, false);
    }
}
