/*
 * On click, unless Locked is set, activates nextPanelObject and then deactivates
 * currentPanelObject through NGUITools.SetActive; DoSwitch makes the same switch without checking
 * Locked.
 */
using UnityEngine;

#pragma warning disable 168
#pragma warning disable 219

/// <summary>
/// Simple NGUI screen switch.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Switch Menu AB")]
public class NGUISwitchMenu : MonoBehaviour
{
    public GameObject currentPanelObject, nextPanelObject;
    [HideInInspector]
    public bool Locked = false;

    public void OnClick()
    {
        if (Locked) return;
        DoSwitch();
    }

    public void DoSwitch()
    {
        NGUITools.SetActive(nextPanelObject, true);
        NGUITools.SetActive(currentPanelObject, false);
    }
}
