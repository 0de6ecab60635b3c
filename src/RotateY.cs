/*
 * Rotates the object every frame by Speed, in degrees per second per axis.
 */
using UnityEngine;

public class RotateY: MonoBehaviour {
  public Vector3 Speed;

  Transform _transform;

  void Awake() { _transform = transform; }
  void Update() { _transform.localEulerAngles += Speed * Time.deltaTime; }
}
