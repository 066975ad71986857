using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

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

	/// <summary>The clock at a turn's start, the moment a rollback to that turn goes back to.</summary>
	class TurnStart
	{
		public double elapsed;
		public float minimumMoveTimer;
		public float minimumMoveTimerMax;
		public int lastActingTurn;
	}

	/// <summary>One step of the clock in the current window, kept while fast-forwarding for RollbackResume.</summary>
	internal class ClockStep
	{
		public float milliseconds;
		public float before;
		public float after;
		public float moveTimer;
		public float timeDamage;
	}

	/// <summary>Where a fast-forward after a rollback ended: replays the window's elapsed time onto a rebuilt view.</summary>
	public class RollbackResume
	{
		/// <summary>The milliseconds of the window replayed.</summary>
		public float animationElapsed;
		readonly BattleSimulation sim;
		readonly List<ClockStep> steps;

		internal RollbackResume(BattleSimulation sim, List<ClockStep> steps)
		{
			this.sim = sim;
			this.steps = steps;
			foreach (ClockStep step in steps)
			{
				animationElapsed += step.milliseconds;
			}
		}

		/// <summary>
		/// Replays the elapsed steps of the current window with events on: step(ms) per step,
		/// beforeEndingSegment just before the step that ends the animation. The clock is set to each
		/// step's values while it plays, and back to the present afterwards.
		/// </summary>
		public void Seek(Action beforeEndingSegment, Action<float> step)
		{
			float timer = sim.minimumMoveTimer;
			float moveTimer = sim.moveTimer;
			foreach (ClockStep clock in steps)
			{
				sim.minimumMoveTimer = clock.before;
				if (clock.before > 0f && clock.after <= 0f && beforeEndingSegment != null)
				{
					beforeEndingSegment();
				}
				sim.minimumMoveTimer = clock.after;
				sim.moveTimer = clock.moveTimer;
				sim.RaiseClock(clock.before, clock.timeDamage);
				if (step != null)
				{
					step(clock.milliseconds);
				}
			}
			sim.minimumMoveTimer = timer;
			sim.moveTimer = moveTimer;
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

	/// <summary>Milliseconds left before the next unit acts (the window the last turn plays in), or of the running countdown.</summary>
	public float minimumMoveTimer;
	/// <summary>The window's full length in milliseconds.</summary>
	public float minimumMoveTimerMax;
	/// <summary>Milliseconds since the current turn began.</summary>
	public float moveTimer;
	/// <summary>True while replaying turns after a rollback: no view event is raised then.</summary>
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
	/// <summary>The state at the start of each turn (before it acted), by turn; turn 1's is the battle's start.</summary>
	public Dictionary<int, BattleSerializable> gameStates = new Dictionary<int, BattleSerializable>();
	/// <summary>The activations run here, by turn.</summary>
	public Dictionary<int, TurnActivation> localActivations = new Dictionary<int, TurnActivation>();
	public readonly List<PastEvent> pastEvents = new List<PastEvent>();

	readonly Dictionary<int, TurnStart> turnStarts = new Dictionary<int, TurnStart>();
	readonly Dictionary<int, Dictionary<int, List<MiniEvent>>> turnEvents = new Dictionary<int, Dictionary<int, List<MiniEvent>>>();
	readonly Dictionary<int, List<Notice>> turnNotices = new Dictionary<int, List<Notice>>();
	/// <summary>Units the server says are dead and that still live here.</summary>
	readonly HashSet<int> serverDeaths = new HashSet<int>();
	List<ClockStep> windowSteps = new List<ClockStep>();
	List<Notice> notices = new List<Notice>();
	/// <summary>Milliseconds ticked since the battle started.</summary>
	double elapsed;
	float lastStep = 20f;
	double fastForwardTarget;
	bool turnBegun;
	bool endingRaised;
	bool ghostStepped;
	int activationCount;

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
		this.settings = settings != null ? settings : new SimulationSettings();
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

	bool Networked
	{
		get { return isNetworkedClient && netPeer != null; }
	}

	/// <summary>The window a turn plays in: the minimum turn length at the game's speed.</summary>
	float TurnLength()
	{
		float speed = rules != null && rules.gameSpeed > 0f ? rules.gameSpeed : 5f;
		return settings.minimumTurnLength * 5f / speed;
	}

	/// <summary>
	/// Builds what the lobby leaves out when the state has not been built yet (the unit index, each
	/// unit's health, abilities and passives from the job table, the deploy areas and the score),
	/// then starts the clock at the state's phase. Raises StateLoaded; the battle moves on from the
	/// first Tick. A state another simulation already built (the server's) is taken as it is.
	/// </summary>
	public void StartBattle()
	{
		if (!battleData.prepared)
		{
			Prepare();
		}
		ResetClock();
		if (!fastForwarding)
		{
			StateLoaded?.Invoke();
		}
	}

	void Prepare()
	{
		BattleSerializable bs = battleData;
		bs.PostLoadInit();
		JobsMeta jobs = rules != null && rules.jobsMeta != null ? rules.jobsMeta : JobsMeta.instance;
		foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
		{
			UnitMeta meta;
			if (!jobs.jobMap.TryGetValue(unit.job, out meta))
			{
				throw new InvalidOperationException("The job table has no job " + unit.job + " (unit " + unit.unitId + ").");
			}
			unit.maxHealth = unit.health = meta.maxHealth;
			unit.visionCircleRadius = meta.visionCircleRadius;
			unit.visionCircleOffset = meta.visionCircleOffset;
			AbilityInstance[] slots = new AbilityInstance[4];
			for (int i = 0; i < slots.Length && i < meta.abilities.Count; i++)
			{
				slots[i] = AbilityInstance.Create(meta.abilities[i]);
			}
			unit.abilityOne = slots[0];
			unit.abilityTwo = slots[1];
			unit.abilityThree = slots[2];
			unit.abilityFour = slots[3];
			unit.ultimate = AbilityInstance.Create(meta.ultimate);
			unit.passives = new List<PassiveInstance>();
			foreach (AbilityUtility.PassiveEnum passive in meta.passives)
			{
				var instance = new PassiveInstance();
				instance.id = passive;
				unit.passives.Add(instance);
			}
			unit.setAbilitiesParent();
			bs.scoreboard.unitData[unit.unitId] = new ScoreEntry();
		}
		bs.unitTurnOrder.Clear();
		bs.playerPositions.Clear();
		BuildDeployAreas(bs);
		bs.levelPhase = BattleSerializable.LevelPhaseType.SETUP;
		bs.prepared = true;
	}

	/// <summary>
	/// The map's tiles lower than 5 in the outer half of the map, split between the teams in equal
	/// sectors around its centre (the first team's faces -z); each area in row order.
	/// </summary>
	void BuildDeployAreas(BattleSerializable bs)
	{
		int teams = bs.battleTeams.Count;
		if (teams == 0 || map == null || map.tiles.Count == 0)
		{
			return;
		}
		Vector3 centre = MapCentre();
		float radius = 0f;
		foreach (HexCoordinates tile in map.tiles.Keys)
		{
			radius = Math.Max(radius, Vector3.Distance(Flat(tile), centre));
		}
		var tiles = new List<HexCoordinates>(map.tiles.Values);
		tiles.Sort((a, b) => a.Z != b.Z ? a.Z.CompareTo(b.Z) : a.X.CompareTo(b.X));
		foreach (HexCoordinates tile in tiles)
		{
			Vector3 offset = Flat(tile) - centre;
			if (tile.Height >= 5 || offset.magnitude < radius / 2f)
			{
				continue;
			}
			float bearing = (float)(Math.Atan2(offset.x, offset.z) * 180.0 / Math.PI);
			int best = 0;
			for (int i = 1; i < teams; i++)
			{
				if (DirectionUtility.AngleDifferenceTwo(bearing, 180f + 360f * i / teams) < DirectionUtility.AngleDifferenceTwo(bearing, 180f + 360f * best / teams))
				{
					best = i;
				}
			}
			bs.battleTeams[best].deployArea.Add(new HexCoordinates(tile.X, tile.Z, tile.Height));
		}
	}

	static Vector3 Flat(HexCoordinates tile)
	{
		return HexCoordinates.ToWorldPosition(new HexCoordinates(tile.X, tile.Z));
	}

	Vector3 MapCentre()
	{
		Vector3 sum = Vector3.zero;
		foreach (HexCoordinates tile in map.tiles.Keys)
		{
			sum += Flat(tile);
		}
		return map.tiles.Count == 0 ? sum : sum / map.tiles.Count;
	}

	bool OnMap(HexCoordinates tile)
	{
		return map == null || map.tiles.Count == 0 || map.tiles.ContainsKey(tile);
	}

	BattleTeamSerializable TeamOf(BattleUnitSerializable unit)
	{
		TeamUtility.TeamType type = battleData.GetTeamFromUnit(unit);
		return battleData.battleTeams.Find(team => team.teamType == type);
	}

	/// <summary>The tiles of the unit's deploy area no living unit stands on, in order; empty for an unknown unit.</summary>
	public List<HexCoordinates> FreeDeployTiles(int unitId)
	{
		var free = new List<HexCoordinates>();
		BattleUnitSerializable unit;
		BattleTeamSerializable team = battleData.battleUnits.TryGetValue(unitId, out unit) ? TeamOf(unit) : null;
		if (team != null)
		{
			free.AddRange(team.deployArea.FindAll(tile => !battleData.playerPositions.ContainsKey(tile)));
		}
		return free;
	}

	/// <summary>The clock a state starts with in its phase: its countdown, or nothing to wait for.</summary>
	void ResetClock()
	{
		var phase = battleData.levelPhase;
		minimumMoveTimerMax = TurnLength();
		minimumMoveTimer = 0f;
		if (phase == BattleSerializable.LevelPhaseType.SETUP || phase == BattleSerializable.LevelPhaseType.BattleRested)
		{
			minimumMoveTimer = settings.countdownLength;
		}
		else if (phase == BattleSerializable.LevelPhaseType.BattleDeployment)
		{
			minimumMoveTimer = settings.deploymentLength;
		}
		moveTimer = 0f;
		timeDamageTaken = 0f;
		currentHealthDrainPerSecond = 0f;
		lastActingTurn = battleData.turnCounter - 1;
		Dictionary<int, List<MiniEvent>> events;
		latestMiniEventsPerUnit = turnEvents.TryGetValue(lastActingTurn, out events) ? events : null;
		windowSteps = new List<ClockStep>();
		endingRaised = false;
		turnBegun = false;
	}

	/// <summary>Advances the battle by one step of milliseconds.</summary>
	public void Tick(float milliseconds)
	{
		if (milliseconds <= 0f)
		{
			return;
		}
		if (!fastForwarding)
		{
			lastStep = milliseconds;
		}
		int rollbacks = rollbackCount;
		if (!turnBegun)
		{
			bool roundStart = battleData.levelPhase == BattleSerializable.LevelPhaseType.SETUP;
			BeginTurn(roundStart);
			if (rollbackCount != rollbacks)
			{
				return;
			}
			if (roundStart && !fastForwarding)
			{
				CountdownStarting?.Invoke();
			}
		}
		elapsed += milliseconds;
		switch (battleData.levelPhase)
		{
			case BattleSerializable.LevelPhaseType.SETUP:
				if (CountDown(milliseconds))
				{
					battleData.levelPhase = BattleSerializable.LevelPhaseType.BattleDeployment;
					minimumMoveTimer = settings.deploymentLength;
				}
				break;
			case BattleSerializable.LevelPhaseType.BattleDeployment:
				if (CountDown(milliseconds))
				{
					AutoDeploy();
					battleData.levelPhase = BattleSerializable.LevelPhaseType.BattleRested;
					minimumMoveTimer = settings.countdownLength;
					if (!fastForwarding)
					{
						CountdownStarting?.Invoke();
					}
				}
				break;
			case BattleSerializable.LevelPhaseType.BattleRested:
				if (CountDown(milliseconds))
				{
					StartFight();
				}
				break;
			case BattleSerializable.LevelPhaseType.BattleExecution:
			case BattleSerializable.LevelPhaseType.Pause:
				RunTurns(milliseconds, rollbacks);
				break;
			case BattleSerializable.LevelPhaseType.VICTORY_FINAL:
				RunVictory(milliseconds);
				break;
		}
	}

	bool CountDown(float milliseconds)
	{
		minimumMoveTimer -= milliseconds;
		return minimumMoveTimer <= 0f;
	}

	/// <summary>Deploys each unit still waiting on the first free tile of its area, facing the map's centre.</summary>
	void AutoDeploy()
	{
		foreach (BattleUnitSerializable unit in battleData.battleUnits.Values)
		{
			List<HexCoordinates> free = FreeDeployTiles(unit.unitId);
			if (!battleData.unitTurnOrder.Contains(unit.unitId) && free.Count > 0)
			{
				DeployUnit(unit.unitId, free[0], DirectionUtility.GetDirectionBetweenTwoVectors(Flat(free[0]), MapCentre()));
			}
		}
	}

	/// <summary>The turns begin; units that never deployed are out of the battle.</summary>
	void StartFight()
	{
		foreach (BattleUnitSerializable unit in battleData.battleUnits.Values)
		{
			if (!battleData.unitTurnOrder.Contains(unit.unitId))
			{
				unit.health = 0f;
			}
		}
		battleData.levelPhase = BattleSerializable.LevelPhaseType.BattleExecution;
		minimumMoveTimer = 0f;
		minimumMoveTimerMax = TurnLength();
		moveTimer = 0f;
		windowSteps.Clear();
		if (!fastForwarding)
		{
			BattleRestarting?.Invoke();
		}
		CheckVictory();
	}

	/// <summary>
	/// The window of the last turn runs down; when it is over unitTurnOrder[0] acts, or waits for an
	/// order (Pause) while time damage drains it. Units whose turn shows nothing act at once, one
	/// after the other.
	/// </summary>
	void RunTurns(float milliseconds, int rollbacks)
	{
		int activations = activationCount;
		var clock = new ClockStep();
		clock.milliseconds = milliseconds;
		clock.before = minimumMoveTimer;
		moveTimer += milliseconds;
		if (minimumMoveTimer > 0f)
		{
			minimumMoveTimer -= milliseconds;
			RaiseClock(clock.before, 0f);
		}
		if (minimumMoveTimer <= 0f)
		{
			for (int i = 0; i <= battleData.unitTurnOrder.Count; i++)
			{
				if (!TryActivate(milliseconds, clock) || minimumMoveTimer > 0f || rollbackCount != rollbacks
					|| battleData.levelPhase == BattleSerializable.LevelPhaseType.VICTORY_FINAL)
				{
					break;
				}
			}
		}
		if (fastForwarding && activations == activationCount && rollbackCount == rollbacks)
		{
			clock.after = minimumMoveTimer;
			clock.moveTimer = moveTimer;
			windowSteps.Add(clock);
		}
	}

	/// <summary>The view's clock events of one step (time damage to the waiting unit, ClockAdvanced, TurnTimeUp).</summary>
	void RaiseClock(float before, float timeDamage)
	{
		if (fastForwarding)
		{
			return;
		}
		if (timeDamage > 0f && ActiveUnit != null)
		{
			TimeDamageDealt?.Invoke(ActiveUnit, timeDamage);
		}
		if (before > 0f)
		{
			ClockAdvanced?.Invoke(before);
			if (minimumMoveTimer <= 0f && battleData.levelPhase != BattleSerializable.LevelPhaseType.VICTORY_FINAL)
			{
				TurnTimeUp?.Invoke();
			}
		}
	}

	/// <summary>
	/// unitTurnOrder[0]'s turn: on a networked client the server's activation is taken over, or the
	/// turn waits for the server when the peer says so. A stunned unit, a dead one, a ghost, a unit
	/// with a premove or a channel acts; a living unit without an order waits and is drained (it acts
	/// when that kills it, or when the server says it died). True when a unit acted.
	/// </summary>
	bool TryActivate(float milliseconds, ClockStep clock)
	{
		BattleUnitSerializable unit = ActiveUnit;
		if (unit == null)
		{
			return false;
		}
		int turn = battleData.turnCounter;
		bool serverKnown = false;
		if (Networked)
		{
			serverKnown = netPeer.ApplyServerActivation(turn, unit);
			if (!serverKnown && netPeer.ShouldAwaitServer(turn, unit))
			{
				battleData.levelPhase = BattleSerializable.LevelPhaseType.Pause;
				return false;
			}
		}
		Move move = Networked ? unit.clientPremove : unit.premove;
		if (unit.isStunned || unit.health <= 0f || move != null || unit.currentlyChanneledAbility() != null)
		{
			Activate(unit, move, 0f);
			return true;
		}
		if (serverKnown || serverDeaths.Contains(unit.unitId))
		{
			Activate(unit, null, unit.health);
			return true;
		}
		battleData.levelPhase = BattleSerializable.LevelPhaseType.Pause;
		float damage = DrainStep(milliseconds);
		if (damage >= unit.health)
		{
			Activate(unit, null, damage);
			return true;
		}
		TimeDamage(unit, damage);
		clock.timeDamage = damage;
		RaiseClock(0f, damage);
		return false;
	}

	/// <summary>This step's time damage; the drain rate starts from the settings and grows every second.</summary>
	float DrainStep(float milliseconds)
	{
		float multiplier = rules != null ? rules.healthDrainPerSecondMultiplier : 1f;
		if (currentHealthDrainPerSecond <= 0f)
		{
			currentHealthDrainPerSecond = settings.healthDrainPerSecond * multiplier * (rules != null ? rules.initialHealthDrainHitMultiplier : 1f);
		}
		float damage = currentHealthDrainPerSecond * milliseconds / 1000f;
		currentHealthDrainPerSecond += settings.healthDrainIncreasePerSecond * multiplier
			* (rules != null ? rules.healthDrainPerSecondIncreaseMultiplier : 1f) * milliseconds / 1000f;
		return damage;
	}

	void TimeDamage(BattleUnitSerializable unit, float damage)
	{
		unit.health -= damage;
		timeDamageTaken += damage;
		ScoreEntry entry;
		if (battleData.scoreboard.unitData.TryGetValue(unit.unitId, out entry) && entry != null)
		{
			entry.timeDamageTaken += damage;
		}
	}

	/// <summary>
	/// The unit's activation of this turn: it carries out move (a stunned unit does nothing and keeps
	/// its premove, a dead one only steps as a ghost), fatalDrain is time damage that kills it first.
	/// Deaths are recorded, the order moves the unit to its end, the turn advances and its window
	/// starts (none when nothing is shown). Events: ActionExecuted, GhostMoved, TurnEnded,
	/// TurnActivated, ScoresChanged, then BattleWon when one team is left.
	/// </summary>
	void Activate(BattleUnitSerializable unit, Move move, float fatalDrain)
	{
		BattleSerializable bs = battleData;
		int turn = bs.turnCounter;
		activationCount++;
		var activation = new TurnActivation();
		activation.unitId = unit.unitId;
		activation.turn = turn;
		activation.healthBefore = unit.health;
		activation.stunned = unit.isStunned;
		activation.ghost = bs.IsGhost(unit);
		bool acts = !activation.stunned && fatalDrain <= 0f && (unit.health > 0f || activation.ghost);
		activation.premove = acts ? Move.CopyOf(move) : null;

		var aliveBefore = new List<BattleUnitSerializable>();
		foreach (BattleUnitSerializable other in bs.battleUnits.Values)
		{
			if (other.health > 0f)
			{
				aliveBefore.Add(other);
			}
		}
		bs.removedObjects.Clear();
		notices = new List<Notice>();
		ghostStepped = false;
		var events = new List<MiniEvent>();
		if (fatalDrain > 0f)
		{
			TimeDamage(unit, fatalDrain);
			if (!fastForwarding)
			{
				TimeDamageDealt?.Invoke(unit, fatalDrain);
			}
		}
		if (unit.health > 0f)
		{
			foreach (AbilityInstance ability in unit.Abilities())
			{
				if (ability != null && ability.remainingCooldown > 0)
				{
					ability.remainingCooldown--;
				}
			}
			EffectUtility.CountDown(unit);
		}
		if (activation.stunned)
		{
			unit.isStunned = false;
		}
		else
		{
			if (acts)
			{
				events.AddRange(Execute(unit, move));
				if (move != null)
				{
					unit.lastAction = Move.CopyOf(move);
				}
			}
			unit.premove = unit.confirmedPremove = unit.clientPremove = null;
		}
		foreach (BattleUnitSerializable other in bs.battleUnits.Values)
		{
			if (other.health > 0f && serverDeaths.Contains(other.unitId))
			{
				other.health = 0f;
			}
		}
		foreach (BattleUnitSerializable dead in aliveBefore)
		{
			if (dead.health > 0f)
			{
				continue;
			}
			if (!events.Exists(me => me.tierThreeAdjustments.ContainsKey(dead.unitId)))
			{
				if (events.Count == 0)
				{
					events.Add(new MiniEvent());
				}
				BattleRules.Kill(bs, dead, -1, events[events.Count - 1]);
			}
			if (!isNetworkedClient)
			{
				dead.serverDeathTurn = turn;
			}
			serverDeaths.Remove(dead.unitId);
		}

		activation.syncSummary = SyncSummary();
		var perUnit = new Dictionary<int, List<MiniEvent>>();
		perUnit.Add(unit.unitId, events);
		turnEvents[turn] = perUnit;
		turnNotices[turn] = notices;
		latestMiniEventsPerUnit = perUnit;
		lastActingTurn = turn;
		localActivations[turn] = activation;
		if (log != null && log.eventLog != null)
		{
			log.eventLog.Log("UNIT_ACTION_ACTIVATION turn " + turn + " unit " + unit.unitId + " [" + Move.Describe(activation.premove) + "] stunned "
				+ activation.stunned + " ghost " + activation.ghost + " health " + activation.healthBefore.ToString("R", CultureInfo.InvariantCulture)
				+ " " + activation.syncSummary);
		}

		bs.unitTurnOrder.Remove(unit.unitId);
		bs.unitTurnOrder.Add(unit.unitId);
		bs.turnCounter++;
		bs.levelPhase = BattleSerializable.LevelPhaseType.BattleExecution;
		timeDamageTaken = 0f;
		currentHealthDrainPerSecond = 0f;
		minimumMoveTimerMax = TurnLength();
		minimumMoveTimer = events.Count > 0 ? minimumMoveTimerMax : 0f;
		moveTimer = 0f;
		windowSteps.Clear();

		if (!fastForwarding)
		{
			if (acts && move != null)
			{
				ActionExecuted?.Invoke(unit.unitId);
			}
			if (ghostStepped)
			{
				GhostMoved?.Invoke(unit.unitId);
			}
			TurnEnded?.Invoke(unit.unitId);
			TurnActivated?.Invoke(activation);
			ScoresChanged?.Invoke();
		}
		if (Networked)
		{
			netPeer.OnLocalActivation(activation);
		}
		if (!CheckVictory())
		{
			BeginTurn(false);
		}
	}

	/// <summary>
	/// Carries out a unit's move: wait does nothing, skip turns it, a ghost steps one tile, an
	/// ability slot or END_CHANNEL goes to the ability's Execute; without a move a channelling unit
	/// goes on with its channel.
	/// </summary>
	List<MiniEvent> Execute(BattleUnitSerializable unit, Move move)
	{
		var none = new List<MiniEvent>();
		var channel = unit.health > 0f ? unit.currentlyChanneledAbility() : null;
		if (move == null)
		{
			return channel != null ? channel.Item2.Execute(this, channel.Item2.channelMove) ?? none : none;
		}
		HexCoordinates tile = BattleRules.Tile(unit);
		if (unit.health <= 0f)
		{
			if (battleData.IsGhostStep(tile, move) && OnMap(move.GhostStepFrom(tile)))
			{
				HexCoordinates to = move.GhostStepFrom(tile);
				unit.gridX = to.X;
				unit.gridZ = to.Z;
				unit.hexDirection = move.moveDirection.endTileFacing;
				ghostStepped = true;
			}
			return none;
		}
		switch (move.action)
		{
			case BattleUnitSerializable.UnitAction.wait:
			case BattleUnitSerializable.UnitAction.move:
				return none;
			case BattleUnitSerializable.UnitAction.skip:
				var miniEvent = new MiniEvent();
				BattleRules.Face(unit, move.moveDirection.endTileFacing, miniEvent);
				none.Add(miniEvent);
				return none;
			case BattleUnitSerializable.UnitAction.END_CHANNEL:
				return channel != null ? channel.Item2.Execute(this, move) ?? none : none;
		}
		AbilityInstance ability = unit.GetAbilityForAction(move.action);
		return ability != null && ability.remainingCooldown <= 0 ? ability.Execute(this, move) ?? none : none;
	}

	/// <summary>"id:health:x:z:facing;" for every unit by id (health round-trip, invariant culture).</summary>
	string SyncSummary()
	{
		var ids = new List<int>(battleData.battleUnits.Keys);
		ids.Sort();
		var summary = new StringBuilder();
		foreach (int id in ids)
		{
			BattleUnitSerializable unit = battleData.battleUnits[id];
			summary.Append(id.ToString(CultureInfo.InvariantCulture)).Append(':')
				.Append(unit.health.ToString("R", CultureInfo.InvariantCulture)).Append(':')
				.Append(unit.gridX.ToString(CultureInfo.InvariantCulture)).Append(':')
				.Append(unit.gridZ.ToString(CultureInfo.InvariantCulture)).Append(':')
				.Append(((int)unit.hexDirection).ToString(CultureInfo.InvariantCulture)).Append(';');
		}
		return summary.ToString();
	}

	/// <summary>When one team or none has living units: VICTORY_FINAL and BattleWon; the last window still runs.</summary>
	bool CheckVictory()
	{
		int standing = battleData.battleTeams.Count(team => !team.teamDead());
		if (standing > 1)
		{
			return false;
		}
		battleData.levelPhase = BattleSerializable.LevelPhaseType.VICTORY_FINAL;
		endingRaised = false;
		if (!fastForwarding)
		{
			BattleWon?.Invoke();
		}
		return true;
	}

	/// <summary>The final window runs down, then BattleEnding and the end screen's countdown, then EXIT.</summary>
	void RunVictory(float milliseconds)
	{
		moveTimer += milliseconds;
		float before = minimumMoveTimer;
		if (before > 0f)
		{
			minimumMoveTimer -= milliseconds;
			RaiseClock(before, 0f);
			if (minimumMoveTimer > 0f)
			{
				return;
			}
		}
		if (!endingRaised)
		{
			endingRaised = true;
			minimumMoveTimer = settings.endScreenLength;
			if (!fastForwarding)
			{
				BattleEnding?.Invoke();
			}
			return;
		}
		battleData.levelPhase = BattleSerializable.LevelPhaseType.EXIT;
	}

	/// <summary>
	/// The start of the current turn: the state is kept (gameStates and the states file) with the
	/// clock, then the server's cached messages up to this turn are replayed (a round's start first
	/// tells the peer).
	/// </summary>
	void BeginTurn(bool roundStart)
	{
		turnBegun = true;
		int turn = battleData.turnCounter;
		var start = new TurnStart();
		start.elapsed = elapsed;
		start.minimumMoveTimer = minimumMoveTimer;
		start.minimumMoveTimerMax = minimumMoveTimerMax;
		start.lastActingTurn = lastActingTurn;
		turnStarts[turn] = start;
		var copy = (BattleSerializable)battleData.CreateCopy();
		gameStates[turn] = copy;
		SaveState(copy, turn);
		if (roundStart && Networked)
		{
			netPeer.OnRoundStarted(turn);
		}
		ReplayMessages(turn);
	}

	void ReplayMessages(int turn)
	{
		int from = Math.Max(1, Math.Min(lastReplayedTurn + 1, turn));
		lastReplayedTurn = turn;
		if (Networked)
		{
			netPeer.ReplayServerMessages(from, turn);
		}
	}

	void SaveState(BattleSerializable state, int turn)
	{
		if (log != null && log.statesDir != null)
		{
			log.SaveState(state, turn);
		}
	}

	/// <summary>The mini events of lastActingTurn; empty when there are none.</summary>
	public List<MiniEvent> GetLastTurnMiniEvents()
	{
		Dictionary<int, List<MiniEvent>> events;
		if (turnEvents.TryGetValue(lastActingTurn, out events))
		{
			foreach (List<MiniEvent> list in events.Values)
			{
				return list;
			}
		}
		return new List<MiniEvent>();
	}

	public IEnumerable<Notice> GetLastTurnNotices()
	{
		List<Notice> found;
		return turnNotices.TryGetValue(lastActingTurn, out found) ? found : new List<Notice>();
	}

	/// <summary>Combat text (healing over time, a shield...) the current turn shows above the unit.</summary>
	public void AddNotice(int unitId, string text)
	{
		var notice = new Notice();
		notice.unitId = unitId;
		notice.text = text;
		notices.Add(notice);
	}

	/// <summary>
	/// Places the unit on a free tile of its team's deploy area with the facing and puts it in the
	/// order; false for an unknown, dead or deployed unit, a tile outside the area or taken, or once
	/// the fight has begun.
	/// </summary>
	public bool DeployUnit(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing)
	{
		BattleUnitSerializable unit;
		if (tile == null || !battleData.battleUnits.TryGetValue(unitId, out unit) || unit.health <= 0f
			|| battleData.unitTurnOrder.Contains(unitId) || battleData.levelPhase > BattleSerializable.LevelPhaseType.BattleRested)
		{
			return false;
		}
		HexCoordinates spot = FreeDeployTiles(unitId).Find(free => free.Equals(tile));
		if (spot == null)
		{
			return false;
		}
		BattleRules.Place(battleData, unit, spot);
		unit.hexDirection = facing;
		battleData.unitTurnOrder.Add(unitId);
		OrderDeployed();
		if (!fastForwarding)
		{
			UnitDeployed?.Invoke(unitId, new HexCoordinates(spot.X, spot.Z, spot.Height), facing);
		}
		return true;
	}

	/// <summary>The deployed units in turn order: the teams take turns, each team's units in roster order.</summary>
	void OrderDeployed()
	{
		var queues = new List<List<int>>();
		foreach (BattleTeamSerializable team in battleData.battleTeams)
		{
			queues.Add(team.battlePlayers.SelectMany(player => player.units).Select(unit => unit.unitId)
				.Where(battleData.unitTurnOrder.Contains).ToList());
		}
		battleData.unitTurnOrder.Clear();
		for (int round = 0; queues.Exists(queue => round < queue.Count); round++)
		{
			foreach (List<int> queue in queues.Where(queue => round < queue.Count))
			{
				battleData.unitTurnOrder.Add(queue[round]);
			}
		}
	}

	/// <summary>
	/// Makes move the unit's premove; false for an unknown or undeployed unit, once the battle is
	/// won, or for a move the unit cannot make: a dead unit only a ghost step onto the map, a living
	/// one no ghost step, an ability slot with an ability off cooldown by its turn, END_CHANNEL only
	/// while channelling. The flag is not used.
	/// </summary>
	public bool AddToMoveQueue(int unitId, Move move, bool flag)
	{
		BattleUnitSerializable unit;
		if (move == null || !battleData.battleUnits.TryGetValue(unitId, out unit) || !battleData.unitTurnOrder.Contains(unitId)
			|| battleData.levelPhase >= BattleSerializable.LevelPhaseType.VICTORY_FINAL || !Allowed(unit, move))
		{
			return false;
		}
		unit.premove = Move.CopyOf(move);
		if (!fastForwarding)
		{
			PremoveChanged?.Invoke(unitId);
		}
		return true;
	}

	bool Allowed(BattleUnitSerializable unit, Move move)
	{
		HexCoordinates tile = BattleRules.Tile(unit);
		if (unit.health <= 0f)
		{
			return battleData.IsGhost(unit) && battleData.IsGhostStep(tile, move) && OnMap(move.GhostStepFrom(tile));
		}
		switch (move.action)
		{
			case BattleUnitSerializable.UnitAction.wait:
				return true;
			case BattleUnitSerializable.UnitAction.move:
				return false;
			case BattleUnitSerializable.UnitAction.skip:
				return move.moveDirection != null;
			case BattleUnitSerializable.UnitAction.END_CHANNEL:
				return unit.currentlyChanneledAbility() != null;
		}
		AbilityInstance ability = unit.GetAbilityForAction(move.action);
		return move.moveDirection != null && ability != null && ability.id != AbilityUtility.AbilityEnum.zeeNoUlt && ability.remainingCooldown <= 1;
	}

	/// <summary>Clears the unit's premove (with confirmCancel, the confirmed one too); false when it has none.</summary>
	public bool CancelPremove(int unitId, bool confirmCancel)
	{
		BattleUnitSerializable unit;
		if (!battleData.battleUnits.TryGetValue(unitId, out unit) || unit.premove == null)
		{
			return false;
		}
		unit.premove = null;
		if (confirmCancel)
		{
			unit.confirmedPremove = null;
			unit.clientPremove = null;
		}
		if (!fastForwarding)
		{
			PremoveChanged?.Invoke(unitId);
		}
		return true;
	}

	/// <summary>
	/// Goes back to the state at turn's start (into the same battleData instance) and forgets what
	/// came after. Without fastForward the view reloads (StateLoaded, RolledBack(false)) and the
	/// battle goes on from there. With it, RolledBack(true), then the turns are played again without
	/// view events up to the time it was, and CaughtUp hands over the current window for the view to
	/// seek. False when there is no state of that turn.
	/// </summary>
	public bool Rollback(int turn, bool fastForward)
	{
		BattleSerializable saved;
		if (!gameStates.TryGetValue(turn, out saved))
		{
			return false;
		}
		double target = fastForwarding ? fastForwardTarget : elapsed;
		TurnStart start;
		if (!turnStarts.TryGetValue(turn, out start))
		{
			start = new TurnStart();
			start.elapsed = target;
			start.minimumMoveTimerMax = TurnLength();
			start.lastActingTurn = turn - 1;
		}
		int rollback = ++rollbackCount;
		LogDebug("rolling back from turn " + battleData.turnCounter + " to turn " + turn + (fastForward ? ", fast-forwarding" : ""));
		battleData.Restore((BattleSerializable)saved.CreateCopy());
		SaveState(battleData, turn);
		Forget(gameStates, turn + 1);
		Forget(turnStarts, turn + 1);
		Forget(localActivations, turn);
		Forget(turnEvents, turn);
		Forget(turnNotices, turn);
		pastEvents.RemoveAll(past => past.turn >= turn);
		serverDeaths.Clear();
		elapsed = start.elapsed;
		ResetClock();
		turnBegun = true;
		minimumMoveTimer = start.minimumMoveTimer;
		minimumMoveTimerMax = start.minimumMoveTimerMax;
		lastActingTurn = start.lastActingTurn;
		Dictionary<int, List<MiniEvent>> events;
		latestMiniEventsPerUnit = turnEvents.TryGetValue(lastActingTurn, out events) ? events : null;
		lastReplayedTurn = turn - 1;

		bool nested = fastForwarding;
		fastForwarding = nested || fastForward;
		fastForwardTarget = target;
		if (!fastForwarding)
		{
			StateLoaded?.Invoke();
		}
		if (!nested)
		{
			RolledBack?.Invoke(fastForward);
		}
		if (Networked)
		{
			netPeer.OnRolledBack();
		}
		ReplayMessages(turn);
		if (!fastForwarding || rollbackCount != rollback)
		{
			return true;
		}
		while (elapsed < target - 0.001f)
		{
			Tick((float)Math.Min(lastStep, target - elapsed));
			if (rollbackCount != rollback)
			{
				return true;
			}
		}
		fastForwarding = false;
		CaughtUp?.Invoke(new RollbackResume(this, new List<ClockStep>(windowSteps)));
		return true;
	}

	static void Forget<T>(Dictionary<int, T> byTurn, int fromTurn)
	{
		foreach (int key in new List<int>(byTurn.Keys))
		{
			if (key >= fromTurn)
			{
				byTurn.Remove(key);
			}
		}
	}

	/// <summary>Takes state as the live state (it becomes battleData), starting its phase's clock; raises StateLoaded.</summary>
	public void LoadState(BattleSerializable state)
	{
		battleData = state != null ? state : new BattleSerializable();
		battleData.PostLoadInit();
		ResetClock();
		if (!fastForwarding)
		{
			StateLoaded?.Invoke();
		}
	}

	/// <summary>The server says the unit died: it dies at the end of this turn's activation (at once, when it is the one waiting).</summary>
	public void FlagServerDeath(int unitId)
	{
		BattleUnitSerializable unit;
		if (battleData.battleUnits.TryGetValue(unitId, out unit) && unit.health > 0f)
		{
			serverDeaths.Add(unitId);
		}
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
