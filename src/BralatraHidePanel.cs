/*
 * Hides Panel when NGUI sends this object an OnClick.
 */
using UnityEngine;

public class BralatraHidePanel : MonoBehaviour {
    public UIPanel Panel;

    void OnClick()
    {
        Panel.Hide();
    }
}
