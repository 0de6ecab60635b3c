// Stand-in for NGUI's UIDraggableCamera (with the game's custom bounds): the host drags it by sending
// OnDrag(Vector2 delta) and releases with OnPress(false), which keeps the camera inside the bounds of
// rootForBounds' widgets, or CustomBounds when UseCustomBounds is set.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
    public Transform rootForBounds;
    public Bounds CustomBounds;
    public bool UseCustomBounds;

    private void OnDrag(Vector2 delta)
    {
        transform.localPosition -= (Vector3)delta;
    }

    private void OnPress(bool pressed)
    {
        if (pressed || (rootForBounds == null && !UseCustomBounds))
        {
            return;
        }
        Bounds b = UseCustomBounds ? CustomBounds : NGUIMath.CalculateAbsoluteWidgetBounds(rootForBounds);
        Vector3 p = transform.position;
        transform.position = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), p.z);
    }
}
