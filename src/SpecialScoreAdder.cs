/*
 * A bear pickup special. GetPrefab loads Misc/Bear or throws, Setup names the child Bear, raises
 * it 0.5 and zeroes its yaw, and Init does nothing.
 */
using System.IO;
using UnityEngine;

public class SpecialScoreAdder : BralatraSpecial
{
    public override GameObject GetPrefab()
    {
        var go = Resources.Load("Misc/Bear", typeof(GameObject)) as GameObject;
        if (go == null)
        {
            throw new FileNotFoundException("Bear");

        }
        return go;
    }

    public override void Setup()
    {
        var g = transform.GetChild(0).gameObject;
        g.name = "Bear";
        g.transform.localPosition = new Vector3(0f, 0.5f, 0f);

        var e = transform.GetChild(0).localRotation.eulerAngles;
        e.y = 0f;
        transform.GetChild(0).localRotation = Quaternion.Euler(e);
    }

    public override void Init()
    {
    }
}
