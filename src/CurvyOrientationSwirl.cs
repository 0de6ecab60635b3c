/// <summary>
/// Swirl scope choices: none, per segment, or across the whole spline.
/// </summary>
public enum CurvyOrientationSwirl
{
	None, Segment, Spline
}
