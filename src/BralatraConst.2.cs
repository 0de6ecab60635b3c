/// <summary>
/// Score limits: StepsMaxScore equals TimeMaxScore, 3000, and BearCost is 1000.
/// </summary>
public class BralatraConst
{
    public const int TimeMaxScore = 3000;
    public const int BearCost = 1000;
    public const int StepsMaxScore = BralatraConst.TimeMaxScore;
}
