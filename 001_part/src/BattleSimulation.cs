using System;
using System.Collections.Generic;

/// <summary>
/// The rules of a battle run over time: phases, deployment, the turn order and its clock, the
/// units' actions and their mini events, time damage, victory, and (on a networked client) the
/// rollback and fast-forward that keep it in step with the server. It runs the same on the server,
/// on clients and in replays, without scene objects; views follow it through its events.
/// </summary>
public class BattleSimulation
{
	/// <summary>Combat text the last turn gave a unit (healing over time, shields...).</summary>
	public class Notice
	{
		public int unitId;
		public string text;
	}

	/// <summary>An event of the battle's history.</summary>
	public class PastEvent
	{
		public int turn;
		public int unitId;
		public BattleConstants.BATTLE_EVENTS kind;
		public Move move;
	}

	/// <summary>Where a fast-forward after a rollback ended: replays the window's elapsed time onto a rebuilt view.</summary>
	public class RollbackResume
	{
		/// <summary>The milliseconds of the window replayed.</summary>
		public float animationElapsed;

		/// <summary>
		/// Replays the elapsed steps of the current window with events on: step(ms) per step,
		/// beforeEndingSegment just before the step that ends the animation.
		/// </summary>
		public void Seek(Action beforeEndingSegment, Action<float> step)
		{
			throw new NotImplementedException("issue 5: seeking the window after a rollback");
		}
	}

	public BattleSerializable battleData;
	/// <summary>Read when used: they may be swapped after construction.</summary>
	public GameSettings rules;
	public BattleMap map;
	public SimulationSettings settings;
	public BattleLogs log;
	public bool isNetworkedClient;
	/// <summary>The network side of a networked client; null offline and on the server.</summary>
	public IBattleNetPeer netPeer;

	/// <summary>Milliseconds left before the next unit acts (the window the last turn plays in).</summary>
	public float minimumMoveTimer;
	/// <summary>The window's full length in milliseconds.</summary>
	public float minimumMoveTimerMax;
	/// <summary>Milliseconds since the current turn began.</summary>
	public float moveTimer;
	/// <summary>True while replaying turns after a rollback.</summary>
	public bool fastForwarding;
	/// <summary>The turn whose mini events are the last turn's.</summary>
	public int lastActingTurn;
	/// <summary>Time damage dealt to the acting unit this turn.</summary>
	public float timeDamageTaken;
	public float currentHealthDrainPerSecond;
	/// <summary>The last turn whose cached server messages were replayed.</summary>
	public int lastReplayedTurn;
	public int rollbackCount;
	/// <summary>The mini events of the latest actions, by acting unit.</summary>
	public Dictionary<int, List<MiniEvent>> latestMiniEventsPerUnit;
	/// <summary>The state before each turn acted, by turn.</summary>
	public Dictionary<int, BattleSerializable> gameStates = new Dictionary<int, BattleSerializable>();
	/// <summary>The activations run here, by turn.</summary>
	public Dictionary<int, TurnActivation> localActivations = new Dictionary<int, TurnActivation>();
	public readonly List<PastEvent> pastEvents = new List<PastEvent>();

	public event Action<float> ClockAdvanced;
	public event Action TurnTimeUp;
	public event Action StateLoaded;
	public event Action BattleRestarting;
	public event Action ScoresChanged;
	public event Action CountdownStarting;
	public event Action<BattleUnitSerializable, float> TimeDamageDealt;
	public event Action<int> ActionExecuted;
	public event Action<int> TurnEnded;
	public event Action BattleWon;
	public event Action BattleEnding;
	public event Action<int, HexCoordinates, DirectionUtility.sideHexagonDirections> UnitDeployed;
	public event Action<int> PremoveChanged;
	public event Action<int> GhostMoved;
	public event Action<bool> RolledBack;
	public event Action<RollbackResume> CaughtUp;
	public event Action<TurnActivation> TurnActivated;

	public BattleSimulation(BattleSerializable battleData, GameSettings rules, BattleMap map, SimulationSettings settings, BattleLogs logs)
	{
		this.battleData = battleData != null ? battleData : new BattleSerializable();
		this.rules = rules;
		this.map = map;
		this.settings = settings;
		log = logs;
	}

	/// <summary>The unit whose turn it is; null before any unit is in the order.</summary>
	public BattleUnitSerializable ActiveUnit
	{
		get
		{
			if (battleData.unitTurnOrder.Count == 0)
			{
				return null;
			}
			BattleUnitSerializable unit;
			battleData.battleUnits.TryGetValue(battleData.unitTurnOrder[0], out unit);
			return unit;
		}
	}

	public void StartBattle()
	{
		throw new NotImplementedException("issue 5: starting a battle");
	}

	/// <summary>Advances the battle by one step of milliseconds.</summary>
	public void Tick(float milliseconds)
	{
		throw new NotImplementedException("issue 5: the battle clock");
	}

	/// <summary>The mini events of lastActingTurn; empty when there are none.</summary>
	public List<MiniEvent> GetLastTurnMiniEvents()
	{
		throw new NotImplementedException("issue 5: the last turn's mini events");
	}

	public IEnumerable<Notice> GetLastTurnNotices()
	{
		throw new NotImplementedException("issue 5: the last turn's notices");
	}

	/// <summary>Places the unit on the tile with the facing; false when the rules do not allow it.</summary>
	public bool DeployUnit(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing)
	{
		throw new NotImplementedException("issue 5: deployment");
	}

	/// <summary>Makes move the unit's premove; false when the rules do not allow it.</summary>
	public bool AddToMoveQueue(int unitId, Move move, bool flag)
	{
		throw new NotImplementedException("issue 5: queueing a premove");
	}

	/// <summary>Clears the unit's premove; false when it cannot.</summary>
	public bool CancelPremove(int unitId, bool confirmCancel)
	{
		throw new NotImplementedException("issue 5: cancelling a premove");
	}

	/// <summary>Goes back to the state before turn; with fastForward, replays to where it was. False when it cannot.</summary>
	public bool Rollback(int turn, bool fastForward)
	{
		throw new NotImplementedException("issue 5: rollback");
	}

	/// <summary>Takes state as the live state.</summary>
	public void LoadState(BattleSerializable state)
	{
		throw new NotImplementedException("issue 5: loading a state");
	}

	/// <summary>The server says the unit died.</summary>
	public void FlagServerDeath(int unitId)
	{
		throw new NotImplementedException("issue 5: deaths the server reports");
	}

	/// <summary>Adds to the battle's history.</summary>
	public void AddToPastEvents(int unitId, BattleConstants.BATTLE_EVENTS kind, Move move = null)
	{
		PastEvent pastEvent = new PastEvent();
		pastEvent.turn = battleData.turnCounter;
		pastEvent.unitId = unitId;
		pastEvent.kind = kind;
		pastEvent.move = Move.CopyOf(move);
		pastEvents.Add(pastEvent);
	}

	/// <summary>Writes to the game's debug log.</summary>
	public void LogDebug(string message)
	{
		if (log != null && log.debugLog != null)
		{
			log.debugLog.Log(message);
		}
	}
}
