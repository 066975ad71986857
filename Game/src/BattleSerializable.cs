using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

/// <summary>
/// The whole state of a battle: teams, players and units, map objects, turn order, phase and
/// score. battleUnits indexes the units of battleTeams (the same objects) and is rebuilt by
/// PostLoadInit, as are the owners of the map objects.
/// </summary>
[Serializable]
public class BattleSerializable : TyrantSerializable
{
	/// <summary>
	/// The phase of the battle. The files name phases in several styles; each spelling is an
	/// alias of one value.
	/// </summary>
	public enum LevelPhaseType
	{
		/// <summary>The countdown before deployment: the phase a battle starts in.</summary>
		SETUP = 0,
		BattleStart = SETUP,
		BattleDeployment = 1,
		/// <summary>The countdown before the fight (also between rounds).</summary>
		BattleRested = 2,
		/// <summary>Turns run: the last turn plays out while the next unit may still choose.</summary>
		BattleExecution = 3,
		MTL = BattleExecution,
		Move = BattleExecution,
		MoveSelect = BattleExecution,
		ATTACK = BattleExecution,
		/// <summary>Waiting for the acting unit's order.</summary>
		Pause = 4,
		PAUSED_FOR_INPUT = Pause,
		/// <summary>The order forms again after a death; nobody acts yet.</summary>
		PostDeath = 5,
		FieldOrder = PostDeath,
		/// <summary>Events play out; no targeting.</summary>
		PLAY_EVENTS = 6,
		VICTORY_FINAL = 7,
		PostEndScreen = VICTORY_FINAL,
		BATTLE_OVER = VICTORY_FINAL,
		EXIT = 8,
	}

	public int turnCounter;
	public LevelPhaseType levelPhase;
	public List<BattleTeamSerializable> battleTeams = new List<BattleTeamSerializable>();
	/// <summary>Deployed units by turn: [0] acts next.</summary>
	public List<int> unitTurnOrder = new List<int>();
	public Scoreboard scoreboard = new Scoreboard();
	/// <summary>True once the simulation has built what the lobby leaves out (abilities, health, deploy areas, score).</summary>
	public bool prepared;
	/// <summary>The highest entity id given out; map objects take the ids after it.</summary>
	public int lastEntityId;

	/// <summary>The units of battleTeams by unit id.</summary>
	[XmlIgnore]
	public Dictionary<int, BattleUnitSerializable> battleUnits = new Dictionary<int, BattleUnitSerializable>();
	/// <summary>The map objects by entity id.</summary>
	[XmlIgnore]
	public SerializableDictionary<int, AbilityObjectSerializable> battleObjects = new SerializableDictionary<int, AbilityObjectSerializable>();
	/// <summary>Objects removed this turn, kept until their dissipation has played.</summary>
	[XmlIgnore]
	public SerializableDictionary<int, AbilityObjectSerializable> removedObjects = new SerializableDictionary<int, AbilityObjectSerializable>();
	/// <summary>Tile (the column, at any height) to the ids of the units on it.</summary>
	[XmlIgnore]
	public SerializableDictionary<HexCoordinates, List<int>> playerPositions = new SerializableDictionary<HexCoordinates, List<int>>();
	/// <summary>Tile to the ids of the map objects on it.</summary>
	[XmlIgnore]
	public SerializableDictionary<HexCoordinates, List<int>> objectPositions = new SerializableDictionary<HexCoordinates, List<int>>();

	[XmlArray("battleObjects")]
	public SerializableEntry<int, AbilityObjectSerializable>[] battleObjectEntries
	{
		get { return battleObjects.Entries(); }
		set { battleObjects.SetEntries(value); }
	}

	[XmlArray("removedObjects")]
	public SerializableEntry<int, AbilityObjectSerializable>[] removedObjectEntries
	{
		get { return removedObjects.Entries(); }
		set { removedObjects.SetEntries(value); }
	}

	[XmlArray("playerPositions")]
	public SerializableEntry<HexCoordinates, List<int>>[] playerPositionEntries
	{
		get { return playerPositions.Entries(); }
		set { playerPositions.SetEntries(value); }
	}

	[XmlArray("objectPositions")]
	public SerializableEntry<HexCoordinates, List<int>>[] objectPositionEntries
	{
		get { return objectPositions.Entries(); }
		set { objectPositions.SetEntries(value); }
	}

	/// <summary>Rebuilds battleUnits from the teams, the units' abilities' owners and the map objects' owners.</summary>
	public override void PostLoadInit()
	{
		base.PostLoadInit();
		battleUnits = new Dictionary<int, BattleUnitSerializable>();
		foreach (BattleTeamSerializable team in battleTeams)
		{
			team.PostLoadInit();
			foreach (BattlePlayerSerializable player in team.battlePlayers)
			{
				player.PostLoadInit();
				foreach (BattleUnitSerializable unit in player.units)
				{
					unit.PostLoadInit();
					battleUnits[unit.unitId] = unit;
				}
			}
		}
		foreach (BattleUnitSerializable unit in battleUnits.Values)
		{
			foreach (int objectId in unit.mapObjects)
			{
				AbilityObjectSerializable owned;
				if (battleObjects.TryGetValue(objectId, out owned))
				{
					owned.parent = unit;
				}
				if (removedObjects.TryGetValue(objectId, out owned))
				{
					owned.parent = unit;
				}
			}
		}
		foreach (AbilityObjectSerializable aos in battleObjects.Values)
		{
			aos.PostLoadInit();
		}
		foreach (AbilityObjectSerializable aos in removedObjects.Values)
		{
			aos.PostLoadInit();
		}
	}

	/// <summary>The team of the player who owns the unit; None when no player owns it.</summary>
	public TeamUtility.TeamType GetTeamFromUnit(BattleUnitSerializable unit)
	{
		foreach (BattleTeamSerializable team in battleTeams)
		{
			foreach (BattlePlayerSerializable player in team.battlePlayers)
			{
				foreach (BattleUnitSerializable owned in player.units)
				{
					if (owned.unitId == unit.unitId)
					{
						return team.teamType;
					}
				}
			}
		}
		return TeamUtility.TeamType.None;
	}

	/// <summary>The player who owns the unit, or null.</summary>
	public BattlePlayerSerializable GetPlayerFromUnit(int unitId)
	{
		foreach (BattleTeamSerializable team in battleTeams)
		{
			foreach (BattlePlayerSerializable player in team.battlePlayers)
			{
				foreach (BattleUnitSerializable owned in player.units)
				{
					if (owned.unitId == unitId)
					{
						return player;
					}
				}
			}
		}
		return null;
	}

	/// <summary>The units of the team's players.</summary>
	public IEnumerable<BattleUnitSerializable> GetTeamUnits(TeamUtility.TeamType teamType)
	{
		List<BattleUnitSerializable> units = new List<BattleUnitSerializable>();
		foreach (BattleTeamSerializable team in battleTeams)
		{
			if (team.teamType != teamType)
			{
				continue;
			}
			foreach (BattlePlayerSerializable player in team.battlePlayers)
			{
				units.AddRange(player.units);
			}
		}
		return units;
	}

	/// <summary>
	/// The deployed unit standing on the tile (any height), a living one before a dead one; null
	/// when there is none.
	/// </summary>
	public BattleUnitSerializable GetUnitAtCoordinates(HexCoordinates tile)
	{
		BattleUnitSerializable found = null;
		foreach (int unitId in unitTurnOrder)
		{
			BattleUnitSerializable unit;
			if (!battleUnits.TryGetValue(unitId, out unit) || unit.gridX != tile.X || unit.gridZ != tile.Z)
			{
				continue;
			}
			if (unit.health > 0f)
			{
				return unit;
			}
			if (found == null)
			{
				found = unit;
			}
		}
		return found;
	}

	/// <summary>
	/// True for a dead unit that still acts, as a ghost: it was deployed and its team still has
	/// living units.
	/// </summary>
	public bool IsGhost(BattleUnitSerializable unit)
	{
		if (unit == null || unit.health > 0f || !unitTurnOrder.Contains(unit.unitId))
		{
			return false;
		}
		foreach (BattleTeamSerializable team in battleTeams)
		{
			if (team.teamType == GetTeamFromUnit(unit))
			{
				return !team.teamDead();
			}
		}
		return false;
	}

	/// <summary>True when step is a ghost step the rules allow from the tile: one tile, any side.</summary>
	public bool IsGhostStep(HexCoordinates from, Move step)
	{
		return from != null && Move.IsGhostMove(step) && step.moveDirection != null
			&& HexCoordinates.DistanceBetweenTwoCoordinates(from, step.GhostStepFrom(from)) == 1;
	}

	/// <summary>A fresh entity id, above every unit's and map object's.</summary>
	public int NewEntityId()
	{
		foreach (int unitId in battleUnits.Keys)
		{
			lastEntityId = Math.Max(lastEntityId, unitId);
		}
		return ++lastEntityId;
	}

	/// <summary>Takes over every field of other, so this instance becomes that state (other is used up).</summary>
	public void Restore(BattleSerializable other)
	{
		foreach (FieldInfo field in typeof(BattleSerializable).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			field.SetValue(this, field.GetValue(other));
		}
	}
}
