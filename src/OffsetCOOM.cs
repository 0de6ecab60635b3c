/*
 * Each frame, copies the local position of the direct child "COM" into the rigidbody's centre of
 * mass, so moving that child moves the centre of mass.
 */
using UnityEngine;

public class OffsetCOOM : MonoBehaviour
{
    private Transform _com;

    private void Awake()
    {
        this._com = this.transform.FindChild("COM");
    }

    private void Update()
    {
        // Needs a child named "COM" and an attached rigidbody, or this throws every frame.
        this.rigidbody.centerOfMass = this._com.localPosition;
    }
}
