/// <summary>
/// Linear, CatmulRom, TCB or Bezier interpolation choices for a curve.
/// </summary>
public enum CurvyInterpolation
{
	Linear, CatmulRom, TCB, Bezier
}
