/*
 * Loads the Misc/Cube prefab from Resources, throwing if it is absent, and once its instance is
 * the first child names it Cube and seats it half a unit up with no rotation; Init does nothing.
 */
using UnityEngine;

public class SpecialCube : BralatraSpecial {
    public override GameObject GetPrefab() {
        var prefab = Resources.Load("Misc/Cube", typeof(GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException("Misc/Cube");

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.name = "Cube";
        go.transform.localPosition = new Vector3(0, 0.5f, 0);
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {}
}
