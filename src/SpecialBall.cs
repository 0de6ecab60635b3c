/*
 * Loads the Misc/Ball prefab from Resources, throwing if it is absent, and once that prefab's
 * instance is the first child, names it Ball and seats it half a unit up with no rotation.
 */
using UnityEngine;

public class SpecialBall : BralatraSpecial {
    public override GameObject GetPrefab() {
        var prefab = Resources.Load("Misc/Ball", typeof(GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException("Misc/Ball");

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.name = "Ball";
        go.transform.localPosition = new Vector3(0, 0.5f, 0);
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {}
}
