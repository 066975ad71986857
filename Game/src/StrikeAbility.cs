using System;
using System.Collections.Generic;

/// <summary>
/// A blow around the caster toward its target (Slam, Cinder Hand: Fire, Cinder Hand: Pinch): the
/// caster turns to the target, and every living unit within the Arc (degrees, centred on that
/// facing; 0 for the one tile ahead) out to the Radius (1 when unset) takes the Damage, gets the
/// Effect, and is pushed Knockback tiles straight on, as far as free tiles of the map go.
/// </summary>
[Serializable]
public class StrikeAbility : AbilityInstance
{
	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		BattleSerializable bs = sim.battleData;
		MiniEvent miniEvent = First(events);
		DirectionUtility.sideHexagonDirections facing = EndFacing(move);
		AbilityAdjustment cast = Animate(miniEvent);
		BattleRules.Face(parent, facing, miniEvent);
		int radius = Math.Max(1, (int)Number("Radius"));
		int knockback = (int)Number("Knockback");
		foreach (HexCoordinates tile in AbilityUtility.GetAoeCoords(bs, Origin, (int)Number("Arc"), radius, facing, 1, 99, false))
		{
			if (!OnMap(sim, tile))
			{
				continue;
			}
			Mark(cast, TileIndicatorUtility.tileIndicatorType.DAMAGE, tile);
			foreach (BattleUnitSerializable unit in UnitsOn(bs, tile))
			{
				Hit(sim, unit, Number("Damage"), miniEvent);
				HexCoordinates to = tile;
				for (int i = 0; i < knockback && unit.health > 0f && Free(bs, sim.map, HexCoordinates.GetNeighborCoords(to, facing)); i++)
				{
					to = HexCoordinates.GetNeighborCoords(to, facing);
				}
				if (!to.Equals(tile))
				{
					BattleRules.MoveEntity(bs, unit, to, MoveType.FORCE, miniEvent);
					Mark(cast, TileIndicatorUtility.tileIndicatorType.LAUNCH, to);
				}
			}
		}
		return true;
	}
}
