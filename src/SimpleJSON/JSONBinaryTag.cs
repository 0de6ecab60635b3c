/*
 * Numeric tags 1 through 7 that mark node kinds in binary JSON.
 */
namespace SimpleJSON
{
	#region BinaryStrip
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
	}
	#endregion BinaryStrip
}
