/// <summary>
/// Selects between the Standard and NoBlendOp shadow compatibility modes.
/// </summary>
public enum ShadowCompatibilityMode
{
    Standard,
    NoBlendOp
}
