// Stand-in for NGUI's UIRoot: the top of a UI hierarchy, of a fixed height in UI units.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    // UI units per screen pixel.
    public float pixelSizeAdjustment
    {
        get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; }
    }

    private void OnEnable()
    {
        // Roots destroyed without OnDisable (a host reset) are dropped.
        list.RemoveAll(r => r == null);
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}
