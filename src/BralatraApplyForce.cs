/*
 * Pushes a rigidbody at a fixed velocity until it has moved a set distance. Update adds each
 * frame's displacement to _t, and FixedUpdate overwrites the velocity with Force while _t is below
 * Duration.
 */
using UnityEngine;

public class BralatraApplyForce : MonoBehaviour
{
    public float Duration = 0.5f;
    public Vector3 Force = Vector3.forward;
    private float _t;
    private Rigidbody _rigidbody;
    private Transform _transform;

    private Vector3 _lastPos = Vector3.zero;

    private void Awake()
    {
        _rigidbody = gameObject.GetComponent<Rigidbody>();
        _transform = transform;
    }

    private void Update()
    {
        var l = (_lastPos - _transform.position).magnitude;
        // Steps of 0.3 or more in one frame are not counted toward the distance.
        if (_t < Duration && l < 0.3f)
        {
            _t += l;
        }
        _lastPos = _transform.position;
    }

    private void FixedUpdate()
    {
        if (_t < Duration)
        {
            _rigidbody.velocity = Force;
        }
    }

    public void Reset()
    {
        _t = 0;
    }
}
