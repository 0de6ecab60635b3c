/*
 * Tilts and slides the camera from gyro input to give a parallax effect, always relative to the
 * rotation and position captured in Awake. It stays still in runner mode and while comics or a
 * tutorial run.
 */
using UnityEngine;

public class CameraParalax : MonoBehaviour
{
    Quaternion _init;
    Vector3 _pos;
    Transform _transform;
    Vector3 _direction;

    BralatraInput _input = new BralatraInput();
    void Awake()
    {
        _transform = transform;
        _init = _transform.rotation;
        _pos = _transform.position;
    }

    void Update()
    {
        if(BralatraGameManager.IsRunner)
            return;

        if (nGuiComics.ComicsRunning)
            return;

        if (Tutorials.IsRunning)
            return;

        _input.GetGyroInput();
        _direction = _input.Direction;

        // Gyro z drives pitch and gyro x drives yaw, both inverted, and x also shifts the camera
        // sideways at half scale; for example, x = 4 gives a -4 degree yaw and a 2 unit offset.
        Quaternion quat = Quaternion.Euler(-_direction.z, -_direction.x, 0);
        _transform.rotation = _init * quat;
        _transform.position = _pos + new Vector3(_direction.x * 0.5f, 0, 0);
        
    }
}
