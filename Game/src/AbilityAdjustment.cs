/// <summary>The caster's own part of a cast: it plays the caster's ability animation.</summary>
public class AbilityAdjustment : TierOneAdjustment
{
}
