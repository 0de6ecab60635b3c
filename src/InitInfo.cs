/*
 * Serializable data holder with no behaviour, grouping a Transform, last position, Animator,
 * rotation, Point2 and MovablePlayer.
 */
using UnityEngine;

[System.Serializable]
public class InitInfo {
	public Transform Transform;
	public Vector3 LastPosition;
	public Transform AnimatorTransform;
	public Animator Animator;
	public Quaternion Rotation;
	public Point2 Point;
	public MovablePlayer Movable;
}
