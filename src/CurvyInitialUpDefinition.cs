/// <summary>
/// Two sources for the starting up vector: control point or minimum axis.
/// </summary>
public enum CurvyInitialUpDefinition
{
	ControlPoint,
	MinAxis
}
