/// <summary>A map object goes away (its dissipation particles play).</summary>
public class DissipateAdjustment : TierOneAdjustment
{
}
