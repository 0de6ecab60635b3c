/*
 * Serializable pairing of a controller object with the state entries recorded for it.
 */
using System;
using UnityEngine;


[Serializable]
public class MecanimControllerDataEntry {
    public UnityEngine.Object Controller;
    public MecanimStateDataEntry[] StatesData;
}
