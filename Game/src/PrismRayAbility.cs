using System;
using System.Collections.Generic;

/// <summary>
/// Prism Ray, channelled: the caster turns to its target and a ray shines along that line, Speed
/// tiles long on the cast and Speed tiles longer each turn the channel goes on (up to the range),
/// hitting every living unit on it for the Damage each of those turns. A recast turns the ray onto
/// a new target without a hit that turn; the release puts it out.
/// </summary>
[Serializable]
public class PrismRayAbility : AbilityInstance
{
	protected override bool Recastable
	{
		get { return true; }
	}

	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		channelCount = 1;
		Shine(sim, move, events, true);
		return true;
	}

	protected override void Continue(BattleSimulation sim, List<MiniEvent> events)
	{
		Shine(sim, channelMove, events, true);
	}

	protected override void Recast(BattleSimulation sim, List<MiniEvent> events)
	{
		Shine(sim, channelMove, events, false);
	}

	void Shine(BattleSimulation sim, Move move, List<MiniEvent> events, bool hits)
	{
		MiniEvent miniEvent = First(events);
		DirectionUtility.sideHexagonDirections facing = EndFacing(move);
		AbilityAdjustment cast = Animate(miniEvent);
		BattleRules.Face(parent, facing, miniEvent);
		int length = tilesPerTurn > 0 ? Math.Min(maxRange, tilesPerTurn * Math.Max(1, channelCount)) : maxRange;
		foreach (HexCoordinates tile in Line(sim, facing, length))
		{
			Mark(cast, TileIndicatorUtility.tileIndicatorType.DAMAGE, tile);
			if (hits)
			{
				foreach (BattleUnitSerializable unit in UnitsOn(sim.battleData, tile))
				{
					Hit(sim, unit, Number("Damage"), miniEvent);
				}
			}
		}
	}
}
