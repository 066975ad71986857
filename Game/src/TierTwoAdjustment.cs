/// <summary>Damage or an effect: shown once the mini event's moves have played.</summary>
public class TierTwoAdjustment : Adjustment
{
}
