/// <summary>
/// An entity affected by another unit's ability: it plays that ability's follow-up animation
/// (the ability in abilitySpot of the adjustment's parent).
/// </summary>
public class NextTurnAdjustment : TierOneAdjustment
{
	public BattleUnitSerializable.UnitAction abilitySpot;
}
