using System;
using System.Collections.Generic;

/// <summary>
/// Heavy Shot: the caster turns to its target and shoots along that line, up to its range or the
/// map's edge; the first living unit on the way takes the Damage.
/// </summary>
[Serializable]
public class HeavyShotAbility : AbilityInstance
{
	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		MiniEvent miniEvent = First(events);
		DirectionUtility.sideHexagonDirections facing = EndFacing(move);
		AbilityAdjustment cast = Animate(miniEvent);
		BattleRules.Face(parent, facing, miniEvent);
		foreach (HexCoordinates tile in Line(sim, facing, maxRange))
		{
			List<BattleUnitSerializable> hit = UnitsOn(sim.battleData, tile);
			if (hit.Count > 0)
			{
				Mark(cast, TileIndicatorUtility.tileIndicatorType.DAMAGE, tile);
				Hit(sim, hit[0], Number("Damage"), miniEvent);
				break;
			}
			Mark(cast, TileIndicatorUtility.tileIndicatorType.PROJECTILE, tile);
		}
		return true;
	}
}
