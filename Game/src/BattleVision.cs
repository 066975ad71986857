using System;
using System.Collections.Generic;

/// <summary>What a team can see of a battle (fog of war).</summary>
public static class BattleVision
{
	/// <summary>
	/// The tiles the team's living units see (height 0): each a circle of its vision radius around
	/// the tile its vision offset ahead of it, and its own tile; a blind unit sees only its neighbours.
	/// </summary>
	public static HashSet<HexCoordinates> VisibleTiles(BattleSerializable bs, TeamUtility.TeamType team)
	{
		var visible = new HashSet<HexCoordinates>();
		foreach (BattleUnitSerializable unit in bs.GetTeamUnits(team))
		{
			if (unit.health <= 0f || !bs.unitTurnOrder.Contains(unit.unitId))
			{
				continue;
			}
			HexCoordinates own = new HexCoordinates(unit.gridX, unit.gridZ);
			bool blind = unit.debuffs.ContainsKey(EffectUtility.EffectEnum.Blind);
			HexCoordinates centre = blind ? own : HexCoordinates.GetNeighborCoords(own, unit.hexDirection, unit.visionCircleOffset);
			int radius = blind ? 1 : unit.visionCircleRadius;
			visible.Add(own);
			for (int dx = -radius; dx <= radius; dx++)
			{
				for (int dz = Math.Max(-radius, -dx - radius); dz <= Math.Min(radius, -dx + radius); dz++)
				{
					visible.Add(new HexCoordinates(centre.X + dx, centre.Z + dz));
				}
			}
		}
		return visible;
	}

	/// <summary>True when the object is secret and not the team's own.</summary>
	public static bool HiddenFrom(BattleSerializable bs, TeamUtility.TeamType team, AbilityObjectSerializable aos)
	{
		return aos.SecretFromOtherTeams() && (aos.parent == null || bs.GetTeamFromUnit(aos.parent) != team);
	}

	/// <summary>True when the team can see the ghost: its own team, or a team that sees its tile.</summary>
	public static bool SeesGhost(BattleSerializable bs, TeamUtility.TeamType team, BattleUnitSerializable ghost)
	{
		return bs.GetTeamFromUnit(ghost) == team || VisibleTiles(bs, team).Contains(new HexCoordinates(ghost.gridX, ghost.gridZ));
	}
}
