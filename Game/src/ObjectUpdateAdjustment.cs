/// <summary>A map object acts or changes (its update particles play).</summary>
public class ObjectUpdateAdjustment : TierOneAdjustment
{
}
