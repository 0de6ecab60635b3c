// Stand-in for NGUI's UICamera: the UI cameras in use; current is the last one enabled that is still on.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static BetterList<UICamera> list = new BetterList<UICamera>();
    public static UICamera current;

    private void OnEnable()
    {
        // Cameras destroyed without OnDisable (a host reset) are dropped.
        list.RemoveAll(c => c == null);
        list.Add(this);
        current = this;
    }

    private void OnDisable()
    {
        list.Remove(this);
        if (current == this)
        {
            current = list.size > 0 ? list[list.size - 1] : null;
        }
    }
}
