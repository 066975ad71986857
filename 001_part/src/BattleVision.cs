using System.Collections.Generic;

/// <summary>What a team can see of a battle (fog of war).</summary>
public static class BattleVision
{
	/// <summary>The tiles the team's living units see.</summary>
	public static HashSet<HexCoordinates> VisibleTiles(BattleSerializable bs, TeamUtility.TeamType team)
	{
		throw new System.NotImplementedException("issue 5: vision");
	}

	/// <summary>True when the object is secret and not the team's own.</summary>
	public static bool HiddenFrom(BattleSerializable bs, TeamUtility.TeamType team, AbilityObjectSerializable aos)
	{
		return aos.SecretFromOtherTeams() && (aos.parent == null || bs.GetTeamFromUnit(aos.parent) != team);
	}

	/// <summary>True when the team can see the ghost.</summary>
	public static bool SeesGhost(BattleSerializable bs, TeamUtility.TeamType team, BattleUnitSerializable ghost)
	{
		throw new System.NotImplementedException("issue 5: who sees a ghost");
	}
}
