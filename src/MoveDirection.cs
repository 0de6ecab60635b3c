/*
 * Four move directions numbered clockwise, starting from Left at 0.
 */
using UnityEngine;

public enum MoveDirection
{
	Left = 0,
	Up = 1,
	Right = 2,
	Down = 3
}
