using System;
using System.Collections.Generic;

/// <summary>
/// Ether Warp, channelled: cast on a free tile in range, the caster gathers itself for the channel
/// and, on the release, warps onto the tile with the facing it picked; a tile taken by then makes
/// it fizzle.
/// </summary>
[Serializable]
public class EtherWarpAbility : AbilityInstance
{
	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		HexCoordinates target = Target(move);
		if (!Free(sim.battleData, sim.map, target))
		{
			return false;
		}
		Mark(Animate(First(events)), TileIndicatorUtility.tileIndicatorType.MOVEMENT, target);
		return true;
	}

	protected override bool Release(BattleSimulation sim, List<MiniEvent> events)
	{
		MiniEvent miniEvent = First(events);
		AbilityAdjustment cast = Animate(miniEvent);
		HexCoordinates target = Target(channelMove);
		if (!Free(sim.battleData, sim.map, target))
		{
			return false;
		}
		BattleRules.MoveEntity(sim.battleData, parent, target, MoveType.INSTANT, miniEvent);
		BattleRules.Face(parent, channelMove.moveDirection.endTileFacing, miniEvent);
		Mark(cast, TileIndicatorUtility.tileIndicatorType.MOVEMENT, target);
		return true;
	}
}
