/// <summary>An effect put on the entity (parent).</summary>
public class EffectAdjustment : TierTwoAdjustment
{
	public Effect effect;
}
