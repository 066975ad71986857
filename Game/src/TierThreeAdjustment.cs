/// <summary>A death: shown last.</summary>
public class TierThreeAdjustment : Adjustment
{
}
