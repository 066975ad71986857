using System.Collections.Generic;

/// <summary>
/// One step of a turn's outcome, by entity id: tier one moves, turns and map objects, tier two
/// damage and effects, tier three deaths. The steps of a turn share its animation window equally.
/// </summary>
public class MiniEvent
{
	public Dictionary<int, TierOneAdjustment> tierOneAdjustments = new Dictionary<int, TierOneAdjustment>();
	public Dictionary<int, List<TierTwoAdjustment>> tierTwoAdjustments = new Dictionary<int, List<TierTwoAdjustment>>();
	public Dictionary<int, TierThreeAdjustment> tierThreeAdjustments = new Dictionary<int, TierThreeAdjustment>();
}
