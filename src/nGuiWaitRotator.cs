/*
 * Spins this object about its Z axis, either smoothly or in fixed ticks, and resets it upright
 * whenever it is enabled.
 */
using UnityEngine;

public class nGuiWaitRotator : MonoBehaviour
{
    public int Steps;

    public float Speed = 36f * 2f;

    private float _t;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
    }

    private void Update()
    {
        if (Steps == 0)
            _transform.Rotate(Vector3.forward, Speed*Time.deltaTime);
        else
        {
            _t += Time.deltaTime;

            // When Steps is not zero, Speed is used as seconds between ticks. With Steps 8, each
            // tick turns -45 degrees.
            if (_t < Speed)
                return;

            _t = 0f;

            _transform.Rotate(Vector3.forward, -360f/Steps);
        }
    }

    private void OnEnable()
    {
        _transform.localRotation = Quaternion.identity;
    }
}
