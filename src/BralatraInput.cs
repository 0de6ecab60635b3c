/*
 * Turns device tilt or an on-screen joystick into a flat movement vector on the X/Z plane,
 * together with its length. A static calibration pass averages accelerometer samples into an
 * offset that every instance shares: call StartCalibration, then Calibrate once per sample, then
 * StopCalibration. Init reads the stored input mode. GetInput or GetGyroInput then refreshes
 * Direction and Magnitude each frame.
 */
using UnityEngine;

public class BralatraInput
{
  public Vector3 Direction
  {
    get { return _direction; }
  }
  private Vector3 _direction = Vector3.zero;
  public float Magnitude
  {
    get { return _magnitude; }
  }
  private float _magnitude;
  public float MagnitudeCorrection
  {
    get { return _magCor; }
  }
  private float _magCor = 1f;
  private static Vector3 _offset = Vector3.zero;
  private static int _avrgN = 0;
  private Vector3 _angle;
  private int _mode; //0 - gyro, 1 - joystick

  public float Smoothing = 5f;

  public static void StartCalibration()
  {
    _offset = Vector3.zero;
    _avrgN = 0;
  }

  public static void Calibrate()
  {
    _offset += Input.acceleration;
    _avrgN++;
  }

  public static void StopCalibration()
  {
    _offset /= _avrgN;
    // Averaged readings longer than one unit are scaled back to unit length before the axis
    // fix-ups below.
    if (_offset.sqrMagnitude > 1f) _offset.Normalize();
    _offset.y *= -1;
    // When z is positive, y is replaced by z + 1, so an averaged z of 0.3 gives an offset y of
    // 1.3.
    if (_offset.z > 0)
      _offset.y = _offset.z + 1;
    Debug.Log("Offset: " + _offset.ToString("0.00") + "; " + _avrgN);
  }

  public void Init()
  {
    _angle = Input.acceleration;
    var ns = new SafeNS("BRALATRA_Obj2");
    SafeNS.Load();
    bool done;
    _mode = ns.Get<int>("inputMode", out done);
    if (_mode == 0)
    {
      // Modes other than 0 and 1 keep the default correction of 1, which is exposed through
      // MagnitudeCorrection.
      _magCor = 1.4f;
    }
    else if (_mode == 1)
    {
      _magCor = 1f;
    }
  }

  public void Reset()
  {
    _direction = Vector3.zero;
    _magnitude = 0;
  }

  public void GetInput()
  {
    // The editor always reads the joystick, whatever mode is stored.
    if (Application.isEditor)
    {
      _direction = new Vector3(nGuiJoystick.Input.x, 0, nGuiJoystick.Input.y);
    }
    else if (_mode == 0)
    {
      GyroInput();
    }
    else if (_mode == 1)
    {
      _direction = new Vector3(nGuiJoystick.Input.x, 0, nGuiJoystick.Input.y);
    }

    // In runner levels forward motion is forced to z = 1, so Magnitude is at least 1 until the
    // level finishes.
    if (BralatraGameManager.IsRunner)
    {
      if (BralatraGameManager.IsFinished)
      {
        _direction = Vector3.zero;
        _magnitude = 0;
        return;
      }

      if (SleepRunner.Instance.IsIntroCamera)
        _direction.x = 0;
      _direction.z = 1;
    }

    _magnitude = _direction.magnitude;
  }

  public void GetGyroInput()
  {
    GyroInput();
    _magnitude = _direction.magnitude;
  }

  private void GyroInput()
  {
    // The filter moves a fraction Smoothing·deltaTime toward the new reading each frame; at 5 and
    // 60 fps that is about 0.083.
    _angle = Vector3.Lerp(_angle, Input.acceleration, Smoothing*Time.deltaTime);
    // When z is positive, y becomes -(z + 1), so z = 0.2 gives y = -1.2.
    if (_angle.z > 0)
    {
      _angle.y = _angle.z + 1;
      _angle.y *= -1;
    }

    // Each axis is clamped to ±0.45 and then multiplied by 2.22, so a full tilt maps to about ±1.
    _direction = new Vector3(Mathf.Clamp(_angle.x - _offset.x, -0.45f, 0.45f), 0, Mathf.Clamp(_angle.y + _offset.y, -0.45f, 0.45f))*2.22f;
    // If both axes are at about 0.999, the length is about 1.41, so the vector is scaled down to
    // 1.
    if (_direction.sqrMagnitude > 1f)
      _direction.Normalize();
  }
}
