/*
 * Constrains a rigidbody on each local axis. Each component of Rotation and Position is a keep
 * factor: 1 leaves the axis free and 0 pins it to the value captured in Awake. Every physics step
 * scales angular and linear velocity in local space, then blends the local Euler angles and
 * position toward their initial values.
 */
using UnityEngine;


[RequireComponent(typeof(Rigidbody))]
public class ConstrainsLocalSpace : MonoBehaviour
{
    public Vector3 Rotation;
    public Vector3 Position;

    Transform _rbTransform;
    Rigidbody _rb;
    Vector3 _v3;
    Vector3 _initPosition;
    Vector3 _initRotation;

    void Awake()
    {
        _rb = rigidbody;
        _rbTransform = transform;

        // Save init pos/rot in local space
        _initPosition = _rbTransform.localPosition;
        _initRotation = _rbTransform.localEulerAngles;
    }

    void FixedUpdate()
    {
        // Transform to local space
        _v3 = _rbTransform.InverseTransformDirection(_rb.angularVelocity);
        // Converting to local space first makes the mask act on the object's own axes rather than
        // world axes.
        _v3.Scale(Rotation);
        _v3 = _rbTransform.TransformDirection(_v3);
        _rb.angularVelocity = _v3;

        // Transform to local velocity
        _v3 = _rbTransform.InverseTransformDirection(_rb.velocity);
        _v3.Scale(Position);
        _v3 = _rbTransform.TransformDirection(_v3);
        _rb.velocity = _v3;

        // Rotation
        _v3 = _rbTransform.localEulerAngles;
        _v3.Scale(Rotation);
        // For example, Rotation.y = 0 with an initial y of 90 gives 0 * current + 1 * 90 = 90,
        // restoring that angle every step; fractional factors mix the two values.
        _v3 += Vector3.Scale(_initRotation, Vector3.one - Rotation);
        _rbTransform.localEulerAngles = _v3;

        // Position
        _v3 = _rbTransform.localPosition;
        _v3.Scale(Position);
        _v3 += Vector3.Scale(_initPosition, Vector3.one - Position);
        _rbTransform.localPosition = _v3;
    }
}
