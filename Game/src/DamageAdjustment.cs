/// <summary>Damage dealt to the entity; negative damage heals.</summary>
public class DamageAdjustment : TierTwoAdjustment
{
	public float damage;
	public int attackerId;

	public bool IsHealing()
	{
		return damage < 0f;
	}
}
