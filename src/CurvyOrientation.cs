/// <summary>
/// Orientation choices: none, the tangent, or the control points.
/// </summary>
public enum CurvyOrientation
{
	None, Tangent, ControlPoints
}
