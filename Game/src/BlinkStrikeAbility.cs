using System;
using System.Collections.Generic;

/// <summary>
/// Blink Strike: the caster vanishes, then appears on the side of the target tile it picked (a
/// free tile of the map), facing the target, and strikes whoever stands there for the Damage. The
/// appearance is a second mini event whose NextTurnAdjustment plays the strike.
/// </summary>
[Serializable]
public class BlinkStrikeAbility : AbilityInstance
{
	protected override bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		BattleSerializable bs = sim.battleData;
		HexCoordinates target = Target(move);
		HexCoordinates landing = HexCoordinates.GetNeighborCoords(target, move.moveDirection.endTileFacing);
		if (!landing.Equals(Origin) && !Free(bs, sim.map, landing))
		{
			return false;
		}
		AbilityAdjustment cast = Animate(First(events));
		Mark(cast, TileIndicatorUtility.tileIndicatorType.MOVEMENT, landing);
		Mark(cast, TileIndicatorUtility.tileIndicatorType.DAMAGE, target);
		MiniEvent strike = Next(events);
		Adjust<NextTurnAdjustment>(strike, parent).abilitySpot = (BattleUnitSerializable.UnitAction)abilityPos;
		BattleRules.MoveEntity(bs, parent, landing, MoveType.INSTANT, strike);
		BattleRules.Face(parent, Opposite(move.moveDirection.endTileFacing), strike);
		foreach (BattleUnitSerializable unit in UnitsOn(bs, target))
		{
			Hit(sim, unit, Number("Damage"), strike);
		}
		return true;
	}
}
