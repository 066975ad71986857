/// <summary>The entity dies.</summary>
public class DeathAdjustment : TierThreeAdjustment
{
}
