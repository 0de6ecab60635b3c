/// <summary>
/// Two clone builder modes: individual clones or clone groups.
/// </summary>
public enum SplinePathCloneBuilderMode
{
    CloneIndividual,
    CloneGroup,
}
