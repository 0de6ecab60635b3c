/// <summary>
/// Colour groups for movable pieces; Ignore marks pieces that cannot move.
/// </summary>
public enum MovableGroup
{
	/// <summary>
	/// Unmovable
	/// </summary>
	Ignore = 0,
	Red,
	Green,
	Blue,
	Yellow,
	Brown,
	Magenta
}
