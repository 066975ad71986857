using System;
using System.Collections.Generic;

/// <summary>A team in a battle.</summary>
[Serializable]
public class BattleTeamSerializable : TyrantSerializable
{
	public TeamUtility.TeamType teamType;
	public List<BattlePlayerSerializable> battlePlayers = new List<BattlePlayerSerializable>();
	/// <summary>The tiles the team's units may deploy on, set when the battle is built.</summary>
	public List<HexCoordinates> deployArea = new List<HexCoordinates>();

	/// <summary>True when none of the team's units is alive (ghosts do not count).</summary>
	public bool teamDead()
	{
		foreach (BattlePlayerSerializable player in battlePlayers)
		{
			foreach (BattleUnitSerializable unit in player.units)
			{
				if (unit.health > 0f)
				{
					return false;
				}
			}
		}
		return true;
	}
}
