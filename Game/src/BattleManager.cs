/*
 * Shows a BattleSimulation in a Unity scene. The simulation holds the battle state and raises
 * events, and this component turns them into GameObjects, animations, combat numbers and tile
 * highlights. FixedUpdate gives the simulation, and any local bots, a millisecond step on each
 * physics frame. OnClockAdvanced maps the simulation's move timer onto the last turn's mini events
 * and plays them in order, and MTLEnd settles whatever is left when the turn's clock runs out.
 * Units and map objects are tracked by id in dictionaries, and their GameObjects are named after
 * that id under "Units", "Effects", "AboveUnitPanels" and "MapObjects". A state load or a rollback
 * throws the view away, rebuilds it from battle data and then replays the elapsed time onto it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



/// <summary>
/// One scene-wide instance is kept in _instance. The simulation events that Attach subscribes to
/// drive the On... handlers below.
/// </summary>
public class BattleManager : MonoBehaviour, IBattleComponent {
	/// <summary>
	/// Set by the first BattleManager to wake. A later one destroys its own GameObject, but Unity
	/// defers that destruction, so the rest of its Awake still runs; only the turn list wiring is
	/// skipped for it.
	/// </summary>
	public static BattleManager _instance;

	/// <summary>
	/// Copied onto the simulation only when EnsureSimulation builds it. Changing it afterwards does
	/// not reach an existing simulation.
	/// </summary>
	public bool isNetworkedClient;

	/// <summary>
	/// When set, the bots play against the simulation in every FixedUpdate, just before the
	/// simulation ticks, with the same millisecond step.
	/// </summary>
	public LocalBots bots;

	[NonSerialized]
	SaltGameClientHelper _networkClient;
	public SaltGameClientHelper networkClient {
		get { return _networkClient; }
		// Assigning a client after the simulation exists pushes the new peer, or null, into it at
		// once. Before that, EnsureSimulation picks the peer up when it builds the simulation.
		set {
			_networkClient = value;
			if (sim != null) {
				sim.netPeer = NetPeer();
			}
		}
	}
	/// <summary>
	/// Null when no network client is set, so the simulation then gets no peer.
	/// </summary>
	IBattleNetPeer NetPeer() {
		return networkClient != null ? networkClient.peer : null;
	}

	public BattleSimulation sim;
	public BattleLogs logs;
	/// <summary>
	/// Counts FixedUpdate calls with or without a simulation, and is the value the test runner
	/// receives on each step.
	/// </summary>
	public ulong frame;

	/// <summary>
	/// Keyed by unit id, and the GameObject is named with that id under "Units". Only HardInitUnits
	/// fills it. DeleteUnit leaves its entry in place, so WipeEverything clears the dictionary
	/// afterwards.
	/// </summary>
	public Dictionary<int, GameObject> battleUnits; //this is used for gameObject lookup and in some rare cases, for mapping to the battleuniserializable
	/// <summary>
	/// Keyed by the AbilityObjectSerializable's entity id. An entry may hold a destroyed object, so
	/// readers test the value before using it.
	/// </summary>
	public Dictionary<int, GameObject> battleObjects;
	/// <summary>
	/// Keyed by player id and rebuilt in HardInitUnits. CombatNumberRelevance looks up the local
	/// player here.
	/// </summary>
	public Dictionary<int, BattlePlayerSerializable> battlePlayers; //This is a cache that redundantly stores BattleTeamSerializable.battlePlayers (where the BattleUnitSerializables are actually stored)

	public BattleSerializable battleData;
	public GameObject linePrefab;
	public HexGrid grid;

	public GameObject ghostPrefab;
    public GameObject battleUnitPrefab;//prefab used to instantiate the battle units
	public GameObject battleObjectPrefab;
	public GameObject battleUnitContainer;
	public GameObject combatNumberPrefab;
	public GameObject abilityCombatNumberContainer;
	public GameObject timeDamageCombatNumberContainer;
	public GameObject turnListContainer;
	public GameObject playerTurnEntryPrefab;
	/// <summary>
	/// Stays null unless Awake finds the turn list panel and this is the surviving instance.
	/// RefreshTurnListPanel checks for that.
	/// </summary>
	TurnListView turnList; // convenient reference
	public GameObject aboveUnitPanelsContainer;
    public GameObject aboveUnitPrefab;
    public GameObject effectsManagerPrefab;
	public GameObject effectsManagerContainer;

	//tooltip display
	PanelUIThing tooltipPanel;
	/// <summary>
	/// Both tooltip references are set in PreInit, so ShowTooltipPanel and HideTooltipPanel need
	/// PreInit to have run first.
	/// </summary>
	Tooltip tooltipDisplay;

	/// <summary>
	/// Holds every combat number or text GameObject in creation order, and SeekAnimation relies on
	/// that order to pick an index range. Numbers destroyed there stay in the list until
	/// WipeEverything clears it, so readers check entries for null.
	/// </summary>
	public List<GameObject> combatNumbers;
	public List<CombatNumber> futureCombatNumbers;

	public MasterSettings ms;//point to this main file in order to access things like battle specific hard settings (animation delays, damage/movement equations, etc)

	/// <summary>
	/// Created on first use by CastTiles. Between turns it is only cleared, never destroyed.
	/// </summary>
	public TileHighlights castTiles;

	public EventLog eventLog;
	public EventLog debugLog;
	public EventLog networkingLog;
	public string gameName;
	public string gamesFolderGameName;
	/// <summary>
	/// The position reached before the latest clock advance, or -1. MTLEnd plays out the remaining
	/// events only when this value lies in the range 0 to Count-1.
	/// </summary>
	int lastMiniEventPos; //point to check when reached

	// Head along miniEvent timings durin time while the animation is playing... or while foresight is refreshing.
	public int miniEventPos;
	/// <summary>
	/// While true, PostTurnAnimate and ShowNotices do nothing. OnBattleRestarting clears it.
	/// </summary>
	bool stopAnimating; //set to true when victory is a done deal. stops the animation.
	/// <summary>
	/// Milliseconds given to each mini event: minimumMoveTimerMax divided by the event count, so
	/// 1000 over 4 events gives 250. It is also the duration of linear, smooth and falling moves.
	/// </summary>
	float miniEventTiming;
	/// <summary>
	/// Refreshed by Update on every rendered frame while a simulation exists, and told about each
	/// death as it is shown.
	/// </summary>
	public readonly GhostPresenter ghosts = new GhostPresenter();


    public ScoreboardManager scoreboardManager;
	public GameObject testRunnerObj;
	public TestRunner testRunner;


	/// <summary>
	/// Frames that take longer than this many real milliseconds are written to the debug log.
	/// </summary>
	const float SLOW_FRAME_MILLISECONDS = 100;

	/*
	 * this exists to handle the possibility of a BattleManager presence in MenuScenes
	 */
	public void Awake() {
		// A second BattleManager in the scene removes itself and leaves the first one in charge.
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
		} else {
			_instance = this;
		}
		// The collections are created here, before any handler can run, so the handlers never find
		// them null.
		battleUnits = new Dictionary<int, GameObject>();
		battleObjects = new Dictionary<int, GameObject>();
		futureCombatNumbers = new List<CombatNumber>();
		battlePlayers = new Dictionary<int, BattlePlayerSerializable>();
		combatNumbers = new List<GameObject>();


		// Resources.Load returns null for a missing path, so a prefab missing from Resources only
		// fails later, when it is instantiated.
		battleUnitPrefab = Resources.Load("Prefab/BattleUnit3D") as GameObject;
		battleObjectPrefab = Resources.Load("Prefab/AbilityObject") as GameObject;
		effectsManagerPrefab = Resources.Load("Prefab/EffectsManager") as GameObject;
		ghostPrefab = Resources.Load("Prefab/Ghost3D") as GameObject;
		playerTurnEntryPrefab = Resources.Load("Prefab/PlayerTurnEntry") as GameObject;
		aboveUnitPrefab = Resources.Load("Prefab/AboveUnitCanvas") as GameObject;
		combatNumberPrefab = Resources.Load("Prefab/CombatNumberCanvas") as GameObject;
		// These lookups need the UI hierarchy to exist in the scene. The scoreboard lookup calls
		// GetComponent at once, so it needs that object present at Awake.
		abilityCombatNumberContainer = GameObject.Find("UIManager/UICanvas/CombatNumbers/Ability");
		timeDamageCombatNumberContainer = GameObject.Find("UIManager/UICanvas/CombatNumbers/TimeDamage");
		linePrefab = Resources.Load("Prefab/LineObject") as GameObject;
		scoreboardManager = GameObject.Find("UIManager/UICanvas/Scoreboard").GetComponent<ScoreboardManager>();
		effectsManagerContainer = GameObject.Find("Effects");
		battleUnitContainer = GameObject.Find("Units");

		turnListContainer = GameObject.Find("UIManager/UICanvas/TurnListPanel");
		// Only the surviving instance wires the turn list, and it adds the component when the
		// panel lacks one.
		if (turnListContainer != null && _instance == this) {
			turnList = turnListContainer.GetComponent<TurnListView>();
			if (turnList == null) {
				turnList = turnListContainer.AddComponent<TurnListView>();
			}
			turnList.Init(this);
			// The timer view goes on the turn list's parent, and only when that parent has none
			// yet, so timers never stack.
			var turnTimerContainer = turnListContainer.transform.parent.gameObject;
			if (turnTimerContainer.GetComponent<TurnTimerView>() == null) {
				var timer = turnTimerContainer.AddComponent<TurnTimerView>();
				timer.Init(this);
			}
		}

		aboveUnitPanelsContainer = GameObject.Find("UIManager/UICanvas/AboveUnitPanels");

		testRunnerObj = GameObject.Find("TestRunner");
		if (testRunnerObj != null) {
			testRunner = testRunnerObj.GetComponent<TestRunner>();
		}


		// Caps rendering at 60 frames per second. The physics steps that drive the simulation run
		// on their own fixed step.
		Application.targetFrameRate = 60;
		// Both positions at -1 mean that no mini event has been animated yet.
		lastMiniEventPos = -1;
		miniEventPos = -1;
	}
	/// <summary>
	/// Must run before a simulation is built. It sets ms, which MakeDebugFoldersAndFiles,
	/// PreloadArt and EnsureSimulation read, and the grid whose map the simulation receives.
	/// </summary>
	public void PreInit() {
		grid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
		
		//note: the tooltipPanel returns a hash when GetComponent is called in awake. Instead I call in preinit.
		//obvious fix is to call PanelUIThing in Start instead, but Tooltip.Start()... and Tooltip.LoadAbility() for that matter
		//are also called before awake... and I didn't want to refactor them further for that.
		tooltipPanel = GameObject.Find("UIManager/UICanvas/Tooltip Panel/Tooltip").GetComponent<PanelUIThing>(); //get tooltip panel and use it.
		tooltipDisplay = tooltipPanel.GetComponent<Tooltip>();

		ms = MasterSettings.instance;
		// Needs ms from the line before, because the log folder is named after the game settings.
		MakeDebugFoldersAndFiles();
		// Previews left over from an earlier battle are dropped before this one starts.
		AbilityPresenter.ForgetAllPreviews();
		PreloadArt();
	}
	/// <summary>
	/// Asks MetaVisuals, before the battle starts, for each ability's model, particle and dissipate
	/// particle, any cloud particle prefab, and each effect's adjustment particle. These are the
	/// same lookups AnimateMiniEvent and PostTurnAnimate make in the middle of a turn.
	/// </summary>
	void PreloadArt() {
		foreach (var am in ms.gameSettings.abilitiesMeta.abilityMap.Values) {
			MetaVisuals.Model(am);
			MetaVisuals.Particle(am);
			MetaVisuals.ParticleDissipate(am);
			// Abilities without a string under "cloudParticlePath" are skipped.
			var cloudParticlePath = am.Get("cloudParticlePath") as string;
			if (cloudParticlePath != null) {
				MetaVisuals.Prefab(cloudParticlePath);
			}
		}
		foreach (var em in ms.gameSettings.effectsMeta.effectMap.Values) {
			MetaVisuals.AdjustmentParticle(em);
		}
	}

	public void Update () {
		// Uses real time, unaffected by Time.timeScale. A 0.15 s frame becomes 150 ms, which is
		// above the threshold, so it is logged with the turn and the level phase.
		float frameTime = Time.unscaledDeltaTime * 1000;// milliseconds
		if (frameTime > SLOW_FRAME_MILLISECONDS && sim != null && debugLog != null) {
			debugLog.Log("slow frame: " + frameTime.ToString("F0") + " ms on turn " + battleData.turnCounter + " (" + battleData.levelPhase.ToString() + ")");
		}
		if (sim != null) {
			// Ghosts follow the simulation on every rendered frame, not on the physics step.
			ghosts.Refresh(this);
		}
		return;
	}
	/// <summary>
	/// Sets gameName from the settings and builds the per-game folder from the log root, the path
	/// separator and the game name. It then creates the three logs according to the user's switches
	/// and hands them to any existing simulation.
	/// </summary>
	public void MakeDebugFoldersAndFiles() {
		gameName = ms.gameSettings.gameName;
		gamesFolderGameName = DirectoryConstants.GAMES_LOG_PATH + System.IO.Path.DirectorySeparatorChar + gameName;
		logs = BattleLogs.Create(DirectoryConstants.GAMES_LOG_PATH, gameName,
			ms.userSettings.debugLogEnabled, ms.userSettings.eventLogEnabled, ms.userSettings.networkingLogEnabled, true);
		eventLog = logs.eventLog;
		debugLog = logs.debugLog;
		networkingLog = logs.networkingLog;
		// Without this, a simulation created earlier would keep writing to the old logs.
		if (sim != null) {
			sim.log = logs;
		}
	}
	/// <summary>
	/// Builds the simulation if needed, then calls StartBattle on it. StartBattle is called on
	/// every call to Init.
	/// </summary>
	public void Init() {
		EnsureSimulation();
		sim.StartBattle();
	}
	/// <summary>
	/// Returns the existing simulation untouched. Otherwise it builds one from battleData, the game
	/// settings, the grid's map and the simulation settings, gives it the current logs, network
	/// flag and peer, and attaches it.
	/// </summary>
	public BattleSimulation EnsureSimulation() {
		if (sim == null) {
			// Runs PreInit first when it has not run yet, because the constructor arguments come
			// from the settings, grid and logs it sets up.
			if (ms == null) {
				PreInit();
			}
			// battleData here is whatever was assigned beforehand. Attach then replaces it with
			// the simulation's own copy.
			var simulation = new BattleSimulation(battleData, ms.gameSettings, grid.map, ms.GetSimulationSettings(), logs);
			simulation.isNetworkedClient = isNetworkedClient;
			simulation.netPeer = NetPeer();
			Attach(simulation);
		}
		return sim;
	}
	/// <summary>
	/// Takes the simulation's battleData as the data shown and subscribes every handler. Each call
	/// adds subscriptions, so attaching the same simulation twice would run each handler twice per
	/// event. Handlers are never removed here.
	/// </summary>
	public void Attach(BattleSimulation simulation) {
		sim = simulation;
		battleData = sim.battleData;

		sim.ClockAdvanced += OnClockAdvanced;
		sim.TurnTimeUp += OnTurnTimeUp;
		sim.StateLoaded += OnStateLoaded;
		sim.BattleRestarting += OnBattleRestarting;
		sim.ScoresChanged += OnScoresChanged;
		sim.CountdownStarting += OnCountdownStarting;
		sim.TimeDamageDealt += OnTimeDamageDealt;
		sim.ActionExecuted += OnActionExecuted;
		sim.TurnEnded += OnTurnEnded;
		sim.BattleWon += OnBattleWon;
		sim.BattleEnding += OnBattleEnding;
		sim.UnitDeployed += OnUnitDeployed;
		sim.PremoveChanged += RefreshPremovePreview;
		sim.GhostMoved += OnGhostMoved;
		sim.RolledBack += OnRolledBack;
		sim.CaughtUp += OnCaughtUp;
	}

	/*
	 *  FixedUpdate overrides unity's physics update function. I call this regardless of it's name, reading the 
	 *  method name as "interval update, used for physics calcs".
	 */
	public void FixedUpdate() {
		// Counted before the simulation check, so the test runner gets steps even before a battle
		// exists.
		frame++;
		if (testRunner != null) {
			testRunner.TryHandleDebugAction(frame);
		}
		if (sim == null) {
			return;
		}
		if (bots != null) {
			// Inside FixedUpdate, Time.deltaTime is the fixed timestep, so a 0.02 s step gives 20
			// ms to both the bots and the tick that follows.
			bots.Play(sim, Time.deltaTime * 1000);
		}
		sim.Tick(Time.deltaTime * 1000);
	}

	public List<MiniEvent> GetLastTurnMiniEvents() {
		return sim.GetLastTurnMiniEvents();
	}
	/// <summary>
	/// Maps the simulation's move timer to an index into the last turn's mini events. With
	/// minimumMoveTimerMax 1000 and 4 events, each event gets 250 ms. A moveTimer of 620 gives 620
	/// / 250 = 2.48, so events up to index 2 are animated; 1100 would give 4, which is capped at
	/// the last index, 3.
	/// </summary>
	void OnClockAdvanced(float previousMinimumMoveTimer) {
		// Once the final victory phase is reached, the clock no longer drives any animation here.
		if (battleData.levelPhase == BattleSerializable.LevelPhaseType.VICTORY_FINAL) {
			return;//victory() in the local battle sim advances the clock each frame until everything stops
		}
        // Recorded before advancing, so MTLEnd can tell whether this turn's animation had begun.
        lastMiniEventPos = miniEventPos;
        var miniEvents = GetLastTurnMiniEvents();
        // Nothing is animated when there are no events or when the minimum move timer has run
        // down.
        if (miniEvents != null && miniEvents.Count > 0 && sim.minimumMoveTimer > 0) {
			miniEventTiming = sim.minimumMoveTimerMax / miniEvents.Count;
			// The cast truncates toward zero, and Math.Min keeps a timer past the end on the last
			// event.
			int reached = Math.Min((int) (sim.moveTimer / miniEventTiming), miniEvents.Count - 1);
			AnimateMiniEventsUpTo(reached);
		}
	}
	// Animates all events up to the specified position, in the necessary order, so
	// that leapfrogging animated events do not overlap:
    //    1) Advance the presentation position, which stops the elapsed-based effects
    //       (decay / flash / drift) from ticking when a new event is picked up.
    //    2) Snap whatever the still-running animations were mid-way through to their
    //       end poses, so the newly started animation's origin uses exact positions.
    //    3) Post-animate the new event, removing map objects that dissipate.
    //    4) Start its movement animations.
    void AnimateMiniEventsUpTo(int reached) {
		// Resumes right after the last started event, so a call whose reached is at or below
		// miniEventPos does nothing. Going from miniEventPos 0 to reached 2: event 0 is
		// post-animated and event 1 starts without a snap; then moves are snapped, event 1 is
		// post-animated and event 2 starts. On the very first event PostAnimateMiniEvent gets -1
		// and does nothing.
		int start = miniEventPos + 1;
		for (int i = start; i <= reached; i++) {
			if (i > start) {
				FinishMoves();
			}
			// Set before AnimateMiniEvent runs, because it reads miniEventPos to spot the turn's
			// first event.
			miniEventPos = i;
			PostAnimateMiniEvent(i - 1);
			AnimateMiniEvent(i);
		}
	}
	/// <summary>
	/// The turn's clock ran out, so everything left over from its animation is settled.
	/// </summary>
	void OnTurnTimeUp() {
		Debug.Log("mtl end on turn " + battleData.turnCounter);
		MTLEnd();
	}
	/// <summary>
	/// Rebuilds the whole view from the battleData the simulation has just loaded, which replaces
	/// the one held here.
	/// </summary>
	void OnStateLoaded() {
		battleData = sim.battleData;
		WipeEverything();

		HardInitUnits(); //this creates new battleunits (game objects with battle units as children)
		foreach (var pair in battleData.battleUnits) {
			// Only units in the turn order are shown. The rest stay disabled, as HardInitUnits
			// created them.
			if (battleData.unitTurnOrder.Contains(pair.Value.unitId)) {
				EnableUnit(pair.Value.unitId);
				if (pair.Value.health <= 0) {
					// Dead units are registered with the ghosts as already shown dead.
					ghosts.DeathShown(pair.Key);
				}
			}
		}
		// Map objects come back at the tiles stored in their own data.
		foreach (var pair in battleData.battleObjects) {
			AbilityObjectSerializable aos = pair.Value;
			var gridPos = new HexCoordinates(aos.gridX, aos.gridZ);
			InitMapObject(aos, gridPos);
		}
		var playerControllerObj = GameObject.Find("PlayerController");
		// The player controller is refreshed only during the battle proper, not in SETUP or EXIT.
		if (playerControllerObj != null && battleData.levelPhase != BattleSerializable.LevelPhaseType.SETUP &&
		    battleData.levelPhase != BattleSerializable.LevelPhaseType.EXIT) {
			var pc = playerControllerObj.GetComponent<PlayerController>();
			pc.AfterRefreshBattle();
			// Input handling is switched off for the frame of the reload.
			pc.handleInputThisFrame = false;
		}
	}

	/// <summary>
	/// Clears the player's visuals, visible tiles and divination. It also lets animations play
	/// again after a win or an ending had stopped them.
	/// </summary>
	void OnBattleRestarting() {
		PlayerController.WipeEverything();
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
			PlayerController._instance.divination.Forget();
			// Preparing the move again needs a unit already selected (bum), which is why it is
			// guarded.
			if (PlayerController._instance.bum != null) PlayerController._instance.ForcePrepareMove(); // the wipe took the aim's range tiles: aim again as the fight starts
		}
		stopAnimating = false;
	}
	void OnScoresChanged() {
		// Skipped while the simulation fast-forwards.
		if (!sim.fastForwarding) {
			scoreboardManager.RefreshScoreboard();
		}
	}
	/// <summary>
	/// Clears the player's visuals and recomputes the visible tiles before the countdown.
	/// </summary>
	void OnCountdownStarting() {

		PlayerController.WipeEverything();
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
		}
	}
	/// <summary>
	/// Shows the time damage a unit has just taken as a red number, but only when not
	/// fast-forwarding and the unit's GameObject exists. Without a player controller the number
	/// counts as visible; with one, the unit's tile must be in visibleTiles. The attacker id -1
	/// leaves relevance to the defender. The default kind, "leader", makes repeated time damage on
	/// that unit in the same turn add into one number.
	/// </summary>
	void OnTimeDamageDealt(BattleUnitSerializable defender, float damage) {
		if (!sim.fastForwarding && GameObject.Find("Units/" + defender.unitId) != null) {
			bool visible = true;
			if (PlayerController._instance != null) {
				var defenderPos = new HexCoordinates(defender.gridX, defender.gridZ);
				if (!PlayerController._instance.visibleTiles.Contains(defenderPos)) {
					visible = false;
				}
			}
			// Lives for half of minimumMoveTimerMax, at a height of 20.
			InstantiateCombatNumber(damage, defender, -1, timeDamageCombatNumberContainer, Color.red, sim.minimumMoveTimerMax * 0.5f, 20, visible);
		}
	}
	void OnActionExecuted(int unitId) {
		// Player reactions are skipped during fast-forward.
		if (PlayerController._instance != null && !sim.fastForwarding) {
			PlayerController._instance.ReturnToDefaultAbilityAfterUse(unitId);
			PlayerController._instance.OnActionExecuted();
		}
	}
	void OnTurnEnded(int unitId) {
		// Reset even when fast-forwarding, so a later MTLEnd treats the turn as not in progress
		// until the clock advances again.
		lastMiniEventPos = -1;
		if (sim.fastForwarding) {
			return;
		}
		// The lookup throws when the unit has no GameObject.
		var endedUnit = getBattleUnitManager(unitId);
		bool turnWasMine = false;
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
			// Divination reports whether the turn that ended belonged to the local player.
			turnWasMine = PlayerController._instance.divination.TurnEnded(unitId);
		}
		// Intentions are redrawn for teammates, or for everyone when spectating. A turn of the
		// player's own that is not shown this way has its previews removed.
		if (ShowsNextTurn(endedUnit.battleUnit)) {
			endedUnit.ShowPremove(grid, this);
		} else if (turnWasMine) {
			endedUnit.WipePremovePreviews();
		}
		RefreshTurnListPanel(turnEnded: true);
	}
	void OnBattleWon() {
		// From now on PostTurnAnimate and ShowNotices do nothing.
		stopAnimating = true;
	}
	/// <summary>
	/// Settles the last turn as if its clock had run out. lastMiniEventPos is put on the last event
	/// so that MTLEnd's play-out check holds (5 events give 4, and 5 &gt; 4), and stopAnimating is
	/// lowered for that one call only. When there is no event list, nothing is settled.
	/// </summary>
	void OnBattleEnding() {
		PlayerController.WipeEverything();
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
		}
		var miniEvents = GetLastTurnMiniEvents();
		if (miniEvents != null) {
			lastMiniEventPos = miniEvents.Count - 1;
			stopAnimating = false;
			MTLEnd();
			stopAnimating = true; // the battle is over: do not start fresh animations
		}
	}

	/// <summary>
	/// A deployed unit is shown, with its panels if alive, then placed and turned at once instead
	/// of walking there, and the turn list is refreshed.
	/// </summary>
	void OnUnitDeployed(int unitId, HexCoordinates gridPos, DirectionUtility.sideHexagonDirections hexDirection) {
		EnableUnit(unitId);
		getBattleUnitManager(unitId).ForceMoveAndFace(gridPos, hexDirection);
		RefreshTurnListPanel();
		// Deploying changes what the player can see only under fog of war.
		if (PlayerController._instance != null && ms.gameSettings.fogOfWar) {
			PlayerController._instance.RefreshVisibleTiles();
		}
	}
	/// <summary>
	/// Nothing is redrawn during fast-forward. Otherwise the unit's intentions and the visible
	/// tiles follow the ghost.
	/// </summary>
	void OnGhostMoved(int unitId) {
		if (sim.fastForwarding) {
			return;
		}
		RefreshPremovePreview(unitId);
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
		}
	}
	/// <summary>
	/// A rollback that will not fast-forward resets every unit's pose from battle data. In both
	/// cases input is dropped for this frame and visibility is recomputed.
	/// </summary>
	void OnRolledBack(bool fastForward) {
		if (!fastForward) {
			ResetAnimations();
		}
		var playerControllerObj = GameObject.Find("PlayerController");
		if (playerControllerObj != null) {
			var pc = playerControllerObj.GetComponent<PlayerController>();
			pc.handleInputThisFrame = false;
			pc.RefreshVisibleTiles();
		}
	}
	/// <summary>
	/// After catching up, the view is rebuilt from scratch and then the elapsed time is replayed
	/// onto it, in that order, because the replay animates the rebuilt objects.
	/// </summary>
	void OnCaughtUp(BattleSimulation.RollbackResume resume) {
		RebuildView();
		SeekAnimation(resume);
	}

	TileHighlights CastTiles() {
		if (castTiles == null) {
			// Needs "TileVisuals/CastTiles" in the scene. Flashing is switched on once, at
			// creation.
			castTiles = TileHighlights.Create(GameObject.Find("TileVisuals/CastTiles").transform, "turn tiles");
			castTiles.flashes = true;
		}
		return castTiles;
	}
	void ClearCastTiles() {
		if (castTiles != null) {
			castTiles.Clear();
		}
	}

	/// <summary>
	/// Removes every unit, map object and combat number from the scene, and forgets pending combat
	/// numbers and shown deaths. Previews are wiped before DeleteUnit destroys each unit. The
	/// dictionary is cleared only after the loop, because a Dictionary cannot change while it is
	/// being enumerated.
	/// </summary>
	public void WipeEverything() {
		futureCombatNumbers.Clear();
		ghosts.ForgetDeaths();
		ClearCastTiles();
		foreach (var pair in battleUnits) {
			pair.Value.GetComponent<BattleUnitManager>().WipeAttackPreviews();
			pair.Value.GetComponent<BattleUnitManager>().WipePremovePreviews();
			DeleteUnit(pair.Key);
		}
		battleUnits.Clear();
		foreach(var pair in battleObjects) {
			DestroyImmediate(pair.Value);
		}
		battleObjects.Clear();
		// Clearing "MapObjects" also removes children that battleObjects never tracked.
		Utility.ClearGameObject("MapObjects");
		foreach (var combatNum in combatNumbers) {
			DestroyImmediate(combatNum);
		}
		combatNumbers.Clear();
	}
	/// <summary>
	/// Walks the units in battleData rather than the GameObject dictionary, so each unit there must
	/// have a manager. Units shown to the player have their intentions redrawn.
	/// </summary>
	public void ResetAnimations() {
		foreach (var pair in battleData.battleUnits) {
			var um = pair.Value.GetBattleUnitManager();
			ResetAnimation(um);
			if (ShowsNextTurn(um.battleUnit)) {
				um.ShowPremove(grid, this);
			}
		}
	}
	/// <summary>
	/// A dead unit gets the post-death view. A living unit that is channelling an ability takes
	/// that ability's animation type, from the second item of the tuple. Otherwise nothing changes.
	/// </summary>
	public void ResetAnimation(BattleUnitManager bum) {
		if (bum.battleUnit.health <= 0) {
			PostDeath(bum.battleUnit.unitId);
			return;
		}
		if (bum.battleUnit.currentlyChanneledAbility() != null) {
			var channeledAbilityTuple = bum.battleUnit.currentlyChanneledAbility();
			bum.currentAnimation = channeledAbilityTuple.Item2.animationType;
		}
	}
	// Hides a unit that is off screen (fog of war: not detected by the player)
	// without removing it from the battle
	public void HideUnit(int unitId) {
		// All four lookups assume the unit was built by HardInitUnits and not deleted since; a
		// missing child makes .gameObject throw.
		GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject teamIndicator = unit.transform.Find("TeamIndicator").gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
		GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		foreach (var skinned in unit.GetAllComponentsInChildren<SkinnedMeshRenderer>()) {
			skinned.enabled = false;
		}
		// Only time damage numbers are hidden; ability numbers and texts are left alone. With
		// names like "12 7 leader", the space after the id keeps unit 1 from also matching unit
		// 12's numbers.
		foreach (Transform child in GameObject.Find("UIManager/UICanvas/CombatNumbers/TimeDamage").transform) {
			// Time-damage numbers are matched by name prefix: the unit id and the space after it.
			if (child.gameObject.name.StartsWith(unitId + " ")) {
				foreach (var cr in child.gameObject.GetAllComponentsInChildren<CanvasRenderer>()) {
					cr.SetAlpha(0.0f);
				}
			}
		}
		foreach (var sprite in effectsManager.GetAllComponentsInChildren<SpriteRenderer>()) {
			sprite.enabled = false;
		}
		foreach (var canvas in aboveUnitPanel.GetAllComponentsInChildren<CanvasRenderer>()) {
			canvas.SetAlpha(0.0f);
		}
		teamIndicator.GetComponentInChildren<SpriteRenderer>().enabled = false;
		// Both flags are set, so the current frame and the previous frame agree on visibility.
		unit.GetComponent<BattleUnitManager>().visible = false;
		unit.GetComponent<BattleUnitManager>().lastFrameVisible = false;
	}
	/// <summary>
	/// Undoes HideUnit: renderers come back on, time damage numbers return to the alpha their
	/// CombatNumber reports, and panels return to healthbarAlpha.
	/// </summary>
	public void ShowUnit(int unitId) {
		GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject teamIndicator = unit.transform.Find("TeamIndicator").gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
		GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		foreach (var skinned in unit.GetAllComponentsInChildren<SkinnedMeshRenderer>()) {
			skinned.enabled = true;
		}
		foreach (Transform child in GameObject.Find("UIManager/UICanvas/CombatNumbers/TimeDamage").transform) {
			if (child.gameObject.name.StartsWith(unitId + " ")) {
				// Each matching child must have a CombatNumber below it.
				CombatNumber combatNum = child.GetComponentInChildren<CombatNumber>();
				foreach (var cr in child.gameObject.GetAllComponentsInChildren<CanvasRenderer>()) {
					cr.SetAlpha(combatNum.ShownAlpha());
				}
			}
		}
		foreach (var sprite in effectsManager.GetAllComponentsInChildren<SpriteRenderer>()) {
			sprite.enabled = true;
		}
		foreach (var canvas in aboveUnitPanel.GetAllComponentsInChildren<CanvasRenderer>()) {
			canvas.SetAlpha(ms.internalSettings.healthbarAlpha);
		}
		teamIndicator.GetComponentInChildren<SpriteRenderer>().enabled = true;
		unit.GetComponent<BattleUnitManager>().visible = true;
		unit.GetComponent<BattleUnitManager>().lastFrameVisible = true;
	}

	/// <summary>
	/// Shows the panels only for a living unit. The id must be in battleUnits.
	/// </summary>
	public void EnableUnit(int unitId) {
		EnableUnit(unitId, battleUnits[unitId].GetComponent<BattleUnitManager>().battleUnit.health > 0);
	}
	/// <summary>
	/// The body is always activated. Effects, panel and team indicator are switched on only when
	/// showAlive, and otherwise stay as they were (HardInitUnits leaves them off). The last
	/// animation is then frozen in place.
	/// </summary>
	public void EnableUnit(int unitId, bool showAlive) {
		GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject teamIndicator = unit.transform.Find("TeamIndicator").gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
		GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		BattleUnitManager bum = unit.GetComponent<BattleUnitManager>();
		unit.SetActive(true);
		if (showAlive) {
			effectsManager.SetActive(true);
			aboveUnitPanel.SetActive(true);
			teamIndicator.SetActive(true);
		}
		bum.FreezeLastAnimation();
	}
	/// <summary>
	/// Deactivates the unit and its three companions without destroying them.
	/// </summary>
	public void DisableUnit(int unitId) {
		GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject teamIndicator = unit.transform.Find("TeamIndicator").gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
		GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		unit.SetActive(false);
		effectsManager.SetActive(false);
		aboveUnitPanel.SetActive(false);
		teamIndicator.SetActive(false);
	}
	/// <summary>
	/// Destroys the unit, its team indicator (a child of the unit), its effects manager and its
	/// above-unit panel. The battleUnits entry stays for the caller to clear.
	/// </summary>
	public void DeleteUnit(int unitId) {
		GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
		GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		unit.GetComponent<BattleUnitManager>().WipeAttackPreviews();
		DestroyImmediate(unit);
		DestroyImmediate(effectsManager);
		DestroyImmediate(aboveUnitPanel);
	}
	/// <summary>
	/// Shows a map object at startPos, keyed by its entity id. If the same data object is already
	/// shown under that id, the method returns at once, so repeated calls for one object are
	/// harmless. A different object under the id is destroyed and replaced.
	/// </summary>
	public void InitMapObject(AbilityObjectSerializable aos, HexCoordinates startPos) {
		GameObject obj;
		if (battleObjects.TryGetValue(aos.entityId, out obj)) {
			//if it's the same it's probably never going to change; exit out, do nothing
			if (obj != null && obj.GetComponent<AbilityObjectManager>().battleObject == aos) {
				return;
			}
			//it's actually new; destroy the old one
			if (obj != null) {
				DestroyImmediate(obj);
			}
			battleObjects.Remove(aos.entityId);
		}
		GameObject objectContainerObj = GameObject.Find("MapObjects");
		GameObject bobj = Instantiate(battleObjectPrefab, objectContainerObj.transform);
		GameObject teamIndicator = bobj.transform.Find("TeamIndicator").gameObject;
		IndicatorManager indicatorMan = teamIndicator.GetComponent<IndicatorManager>();
		SpriteRenderer indicatorSprite = teamIndicator.GetComponent<SpriteRenderer>();
		bobj.name = aos.entityId.ToString();
		AbilityObjectManager om = bobj.GetComponent<AbilityObjectManager>();
		indicatorMan.battleObject = bobj;
		var origAlpha = indicatorSprite.color.a;
		// The object needs a parent unit with a BattleUnitManager, because its indicator takes
		// that unit's team colour.
		var battleUnitManager = aos.parent.GetBattleUnitManager();
		indicatorSprite.color = TeamsMeta.instance.teamMap[battleUnitManager.battleTeam.teamType].color;
		// The team colour replaces RGB but keeps the prefab's alpha: a prefab alpha of 0.5 with a
		// team colour of alpha 1 gives the team colour at 0.5.
		indicatorSprite.color = new Color(indicatorSprite.color.r, indicatorSprite.color.g, indicatorSprite.color.b, origAlpha);

		om.battleEntity = aos;
		// Start is called directly, before updateParticleSystem is read and before the object is
		// placed.
		om.Start();
		if (om.updateParticleSystem != null) {
			initParticle(om.updateParticleSystem, true);
		}
		if (!battleObjects.ContainsKey(aos.entityId)) {
			battleObjects.Add(aos.entityId, bobj);
		}
		Vector3 rawStartPos = HexCoordinates.ToWorldPosition(startPos);
		om.transform.position = new Vector3(rawStartPos.x, rawStartPos.y, rawStartPos.z);
		bobj.SetActive(true);
		// Hidden at once when the local player cannot see it. Without a player controller it stays
		// visible.
		if (PlayerController._instance != null && !PlayerController._instance.SeesObject(aos, startPos)) {
			HideMapObject(aos.entityId);
		}
	}
	// Removes the map objects this client still shows but the battle data no longer holds,
	// along with any object under "MapObjects" that is not tracked at all
	void DropStaleMapObjects() {
		// Ids are gathered first and removed afterwards, because a Dictionary cannot be changed
		// while it is enumerated. An entry is stale when its GameObject is destroyed or lacks an
		// AbilityObjectManager, or when battle data no longer holds that object.
		var stale = new List<int>();
		foreach (var pair in battleObjects) {
			// Unity's == treats a destroyed GameObject as null, so destroyed entries count as
			// stale.
			var aom = pair.Value != null ? pair.Value.GetComponent<AbilityObjectManager>() : null;
			if (aom == null || !StillInBattle(pair.Key, aom.battleObject)) {
				stale.Add(pair.Key);
			}
		}
		foreach (var id in stale) {
			if (battleObjects[id] != null) {
				DestroyImmediate(battleObjects[id]);
			}
			battleObjects.Remove(id);
		}
		var objectContainerObj = GameObject.Find("MapObjects");
		if (objectContainerObj != null) {
			var untracked = new List<GameObject>();
			foreach (Transform child in objectContainerObj.transform) {
				if (!battleObjects.ContainsValue(child.gameObject)) {
					untracked.Add(child.gameObject);
				}
			}
			foreach (var child in untracked) {
				DestroyImmediate(child);
			}
		}
	}
	// True while the battle data holds (or has just removed) this very object under this id
	bool StillInBattle(int id, AbilityObjectSerializable shown) {
		// Both checks compare the very instance, not just the id, so an id that now holds a new
		// object makes the shown one stale.
		AbilityObjectSerializable server;
		if (battleData.battleObjects.TryGetValue(id, out server) && server == shown) {
			return true;
		}
		return battleData.removedObjects.TryGetValue(id, out server) && server == shown;
	}
	/// <summary>
	/// Unknown ids and destroyed objects are ignored. The team indicator, particle and model
	/// children are each optional, and for the model only the first Renderer found is switched.
	/// </summary>
	public void SetMapObjectVisible(int objId, bool visible) {
		if (battleObjects.ContainsKey(objId)) {
			GameObject obj = battleObjects[objId];
			if (obj) {
				var ti = obj.transform.Find("TeamIndicator");
				if (ti != null) {
					ti.gameObject.GetComponent<SpriteRenderer>().enabled = visible;
				}
				var particle = obj.transform.Find("Particle");
				if (particle != null) {
					particle.gameObject.SetActive(visible);
				}
				var model = obj.transform.Find("Model");
				if (model != null) {
					model.gameObject.GetComponentInChildren<Renderer>().enabled = visible;
				}
				obj.GetComponent<AbilityObjectManager>().visible = visible;
				obj.GetComponent<AbilityObjectManager>().lastFrameVisible = visible;
			}
		}
	}
	public void ShowMapObject(int objId) {
		SetMapObjectVisible(objId, true);
	}
	public void HideMapObject(int objId) {
		SetMapObjectVisible(objId, false);
	}

	// This destroys battle unit objects and replaces them with new ones using the battleData
	public void HardInitUnits() {
		foreach (var pair in battleUnits) {
			// The old objects are found by the tracked GameObject's name, which is the unit id.
			GameObject unit = GameObject.Find("Units").transform.Find(pair.Value.name).gameObject;
			GameObject effectsManager = GameObject.Find("Effects").transform.Find(pair.Value.name).gameObject;
			GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(pair.Value.name).gameObject;
			DestroyImmediate(unit);
			DestroyImmediate(effectsManager);
			DestroyImmediate(aboveUnitPanel);
			DestroyImmediate(pair.Value);
		}
		if (battleObjects == null) {
			debugLog.Log("battleObjects null");
		}
		foreach (var pair in battleObjects) {
			DestroyImmediate(pair.Value);
		}
		battleObjects.Clear();
		battleUnits.Clear();
		battlePlayers.Clear();
		if (battleData == null) {
			debugLog.Log("battleData null");
		}
		foreach (BattleTeamSerializable bts in battleData.battleTeams) {
			foreach (BattlePlayerSerializable bps in bts.battlePlayers) {
				battlePlayers.Add(bps.playerId, bps);
				foreach (BattleUnitSerializable bus in bps.units) {
					GameObject bobj = Instantiate(battleUnitPrefab, battleUnitContainer.transform);
					bobj.name = bus.unitId.ToString();
					battleUnits.Add(bus.unitId, bobj);
					BattleUnitManager bum = bobj.GetComponent<BattleUnitManager>();
					bum.battleUnit = bus;
					bum.battlePlayer = bps;
					bum.battleTeam = bts;
					GameObject effectsManager = Instantiate(effectsManagerPrefab, effectsManagerContainer.transform);
					effectsManager.GetComponent<EffectsManager>().bum = bum;
					effectsManager.name = bus.unitId.ToString();
					bum.effectsManager = effectsManager.GetComponent<EffectsManager>();

					GameObject aboveUnitPanel = Instantiate(aboveUnitPrefab, aboveUnitPanelsContainer.transform);
					aboveUnitPanel.name = bus.unitId.ToString();
					aboveUnitPanel.GetComponentInChildren<AboveBattleUnit>().battleUnit = bobj;
					GameObject teamIndicator = bobj.transform.Find("TeamIndicator").gameObject;
					SpriteRenderer indicatorSprite = teamIndicator.GetComponent<SpriteRenderer>();
					IndicatorManager indicatorMan = teamIndicator.GetComponent<IndicatorManager>();
					indicatorMan.battleUnit = bobj;
					var origAlpha = indicatorSprite.color.a;
					// The same alpha-keeping recolour as for map objects.
					indicatorSprite.color = TeamsMeta.instance.teamMap[bum.battleTeam.teamType].color;
					indicatorSprite.color = new Color(indicatorSprite.color.r, indicatorSprite.color.g, indicatorSprite.color.b, origAlpha);

					// Start runs now, so the manager is set up before the position is forced
					// below.
					bum.Start();
					//force the units to their correct positions instead of walking them from 0,0; we don't do this for most cases because
					//we DO want smooth movement of a unit that is simply falling out of combat between alive states
					if (bus.health <= 0) {
						bum.ForcePosition(bus.BodyTile());
					}
					// All four objects start inactive, and EnableUnit decides what to show.
					bobj.SetActive(false);
					effectsManager.SetActive(false);
					aboveUnitPanel.SetActive(false);
					teamIndicator.SetActive(false);
				}
			}
		}
		RefreshTurnListPanel();
	}
	void RefreshTurnListPanel(bool turnEnded = false) {
		// Does nothing when Awake found no turn list. turnEnded tells the list that a turn ended,
		// not just that the order changed.
		if (turnList != null) {
			turnList.OrderChanged(turnEnded);
		}
	}
	/// <summary>
	/// The unit at the head of the turn order. An empty turn order throws.
	/// </summary>
	public BattleUnitManager getActiveBattleUnitManager() {
		var unitId = battleData.unitTurnOrder[0];
		return battleUnits[unitId].GetComponent<BattleUnitManager>();
	}
	/// <summary>
	/// Returns the same unit as getActiveBattleUnitManager: the head of the turn order.
	/// </summary>
	public BattleUnitManager getNextActiveBattleUnitManager() {
		var unitId = battleData.unitTurnOrder[0];
		return battleUnits[unitId].GetComponent<BattleUnitManager>();
	}
	public BattleUnitManager getBattleUnitManager(int unitId) {
		// Throws KeyNotFoundException when the unit has no GameObject.
		return battleUnits[unitId].GetComponent<BattleUnitManager>();
	}

	/// <summary>
	/// Finishes a turn's animation. First it does the tier-one work of the single event at
	/// miniEventPosition: new objects shown, update particles paused, dissipated objects destroyed.
	/// Then it applies the tier-two and tier-three results of every event in the turn. The position
	/// must index the event list, and MTLEnd passes one it has checked.
	/// </summary>
	void PostTurnAnimate(int miniEventPosition, float speedFactor = 1) {
		if (sim.latestMiniEventsPerUnit == null || stopAnimating) {
			return;
		}
		var miniEvents = GetLastTurnMiniEvents();
		if (miniEvents.Count <= 0) {
			return;
		}
		foreach (var adjPair in miniEvents[miniEventPosition].tierOneAdjustments) {
			TierOneAdjustment adjustment = adjPair.Value;
			foreach (var objectTuple in adjustment.newObjects) {
				// InitMapObject returns early for an object already shown, so objects that
				// PostAnimateMiniEvent already created are not rebuilt.
				InitMapObject(objectTuple.Item2, objectTuple.Item1);
			}
			AbilityObjectManager aom = null;
			// Unity's bool conversion of a GameObject is false once it is destroyed.
			if (battleObjects.ContainsKey(adjPair.Key) && battleObjects[adjPair.Key]) {
				aom = battleObjects[adjPair.Key].GetComponent<AbilityObjectManager>();
				if (adjustment is ObjectUpdateAdjustment && aom.updateParticleSystem != null) {
					aom.updateParticleSystem.Pause();
				}
			}
			if (adjustment is DissipateAdjustment) {
				if (battleObjects.ContainsKey(adjPair.Key)) {
					DestroyImmediate(battleObjects[adjPair.Key]);
				}
				// Removing an absent key from a Dictionary does nothing.
				battleObjects.Remove(adjPair.Key);
			}
		}
		foreach (MiniEvent miniEvent in GetLastTurnMiniEvents()) {
			foreach (var pair in miniEvent.tierTwoAdjustments) {
				List<TierTwoAdjustment> tierTwoAdjustments = pair.Value;
				for (int i = 0; i < tierTwoAdjustments.Count; i++) {
					TierTwoAdjustment adjustment = tierTwoAdjustments[i];
					if (adjustment is DamageAdjustment) {
						DamageAdjustment damageAdj = (DamageAdjustment)adjustment;
						BattleUnitSerializable target = battleUnits[pair.Key].GetComponent<BattleUnitManager>().battleUnit;
						// Healing is shown as -damage in green under its own "healing" kind, so it
						// never adds into the damage number. Hits add up per unit, turn and kind:
						// hits of 30 and 12 on unit 5 in turn 9 show one "5 9 leader" number of
						// 42.
						if (damageAdj.IsHealing()) {
							InstantiateCombatNumber(-damageAdj.damage, target, damageAdj.attackerId, abilityCombatNumberContainer, Color.green, sim.minimumMoveTimerMax * 0.9f, 20, true, "healing");
						} else {
							// Damage and healing use heights -20 and 20, and both last 0.9 of
							// minimumMoveTimerMax.
							InstantiateCombatNumber(damageAdj.damage, target, damageAdj.attackerId, abilityCombatNumberContainer, Color.white, sim.minimumMoveTimerMax * 0.9f, -20, true);
						}
					}
					if (adjustment is EffectAdjustment) {
						EffectAdjustment ea = (EffectAdjustment)adjustment;
						Effect effect = ea.effect;
						// The effect type must be in the effects map, or the indexer throws.
						EffectMeta em = MasterSettings.instance.gameSettings.effectsMeta.effectMap[effect.effectType];
						// Effects without an adjustment particle leave nothing behind. The others
						// spawn one at the affected entity's tile, named after the effect id.
						if (MetaVisuals.AdjustmentParticle(em) != null) {
							var lingeringParticleContainer = GameObject.Find("LingeringParticles");
							var lp = Instantiate(MetaVisuals.AdjustmentParticle(em), lingeringParticleContainer.transform);
							lp.name = "effect " + effect.effectId;
							var particleSystem = lp.GetComponent<ParticleSystem>();
							initParticle(particleSystem, true);
							foreach (ParticleSystem pSys in lp.GetAllComponentsInChildren<ParticleSystem>()) {
								initParticle(pSys, true);
							}
							Vector3 rawStartPos = HexCoordinates.ToWorldPosition(new HexCoordinates(ea.parent.gridX, ea.parent.gridZ));
							lp.transform.position = new Vector3(rawStartPos.x, rawStartPos.y, rawStartPos.z);
						}
					}
				}
			}
			foreach (var pair in miniEvent.tierThreeAdjustments) {
				TierThreeAdjustment adjustment = pair.Value;
				// The death animation starts on the body, then PostDeath hides its panels and
				// records the death.
				if (adjustment is DeathAdjustment) {
					BattleUnitManager bum = battleUnits[pair.Key].GetComponent<BattleUnitManager>();
					bum.battleUnit.lastAnimation = AnimationType.DEATH;
					bum.currentAnimation = AnimationType.DEATH;
					bum.StartAnimation(bum.battleUnit.lastAnimation.ToString(), 0, 1, speedFactor);
					PostDeath(bum.battleUnit.unitId);
				}
			}
		}
	}

	//Particle systems are disabled when paused; you have to initialize each one when creating to both set the speed correctly, and to set whether it starts out last or first in the rendering order
	// changeduration exists for things like particles with orbs that fall off; if you animate the orb at 2x game speed, you also have to animate the particles falling off it at 2x the rate... but not the particles in the orb, so changeduration is false.
	void initParticle(ParticleSystem ps, bool changeDuration) {
		// Paused here and played at the end, so each system restarts with the speed set below.
		ps.Pause();
		var psMain = ps.main;
		ParticleSystem.MinMaxCurve startSpeed = psMain.startSpeed;
		ParticleSystem.MinMaxCurve startDelay = psMain.startDelay;
		ParticleSystem.MinMaxCurve startLifetime = psMain.startLifetime;
		startSpeed = startSpeed.constant * (ms.gameSettings.gameSpeed / 5.0f);
		startDelay = startDelay.constant * (ms.gameSettings.gameSpeed / 5.0f);
		startLifetime = startLifetime.constant / ((ms.gameSettings.gameSpeed + 0.01f) / 5.0f);// no longer use changeDuration: this is the generic init command
		// Every system set up here plays once instead of looping.
		psMain.loop = false;


		// Simulation speed is game speed over 5: a gameSpeed of 10 runs particles at 2x, and 5
		// runs them at 1x. MainModule writes straight through to the particle system, so nothing
		// needs assigning back.
		psMain.simulationSpeed = ms.gameSettings.gameSpeed / 5.0f;

		ps.Play();
	}

	//this paints the lingering particles that persist after the mini event 
	void initLingeringParticles(GameObject lingeringParticlePrefab, HexCoordinates position) {
		// A null prefab spawns nothing. Otherwise the root system and each child system are set up
		// and placed at the hex's world position.
		if (lingeringParticlePrefab != null) {
			var lingeringParticleContainer = GameObject.Find("LingeringParticles");
			GameObject lp = Instantiate(lingeringParticlePrefab, lingeringParticleContainer.transform);
			var particleSystem = lp.GetComponent<ParticleSystem>();
			initParticle(particleSystem, true);
			foreach (ParticleSystem ps in lp.GetAllComponentsInChildren<ParticleSystem>()) {
				initParticle(ps, true);
			}
			Vector3 rawStartPos = HexCoordinates.ToWorldPosition(position);
			lp.transform.position = new Vector3(rawStartPos.x, rawStartPos.y, rawStartPos.z);
		}
	}
	//this applies mini event to an object in the scene
	public void AnimateMiniEvent(int miniEventPosition, float speedFactor = 1) {

		// Starts the movement and animation of one mini event. Each tier-one adjustment is matched
		// to a unit, otherwise to a map object, otherwise it is logged and skipped. Object updates
		// replay their particles and override the object's animation over miniEventTiming. A
		// dissipating object leaves lingering particles and is removed from battleObjects.
		debugLog.Log("animating mini Event " + miniEventPosition + " on turn " + battleData.turnCounter);
		MiniEvent miniEvent = GetLastTurnMiniEvents()[miniEventPosition];
		BattleSerializable previous;
		// The turn state before the current one. It stays null when the simulation kept no such
		// state; a turn counter of 0, for example, asks for key -1.
		sim.gameStates.TryGetValue(battleData.turnCounter - 1, out previous);

		foreach (var adjPair in miniEvent.tierOneAdjustments) {
			EntityManager em = null;
			TierOneAdjustment adjustment = adjPair.Value;
			if (battleUnits.ContainsKey(adjPair.Key)) {
				em = battleUnits[adjPair.Key].GetComponent<BattleUnitManager>();
			} else if (battleObjects.ContainsKey(adjPair.Key)) {
				var obj = battleObjects[adjPair.Key];
				em = battleObjects[adjPair.Key].GetComponent<AbilityObjectManager>();
				AbilityObjectManager aom = (AbilityObjectManager)em;
				if (adjustment is ObjectUpdateAdjustment) {
					if (aom.updateParticleSystem != null) {
						aom.updateParticleSystem.Play();
					}
					AbilityObjectPresenter.ObjectAnimateOverride((AbilityObjectSerializable)aom.battleEntity, aom, miniEventTiming);
				}
				if (adjustment is DissipateAdjustment) {
					initLingeringParticles(MetaVisuals.ParticleDissipate(aom.am), em.gridPosition);
					// Destroy is deferred to the end of the frame, so em can still have its move
					// set up below.
					Destroy(obj);
					battleObjects.Remove(adjPair.Key);
				}
			} else {
				debugLog.Log("em not found");
				continue;
			}

			// we add this complexity because the units can move, so we have to first check if the forcemove reverts the unit to the current position, because this took way way way to long to discover otherwise
			// (a unit not yet deployed in that state, as in the first turn's, taken before the deployment, has no position to revert to)
			if (miniEventPos == 0 && battleUnits.ContainsKey(adjPair.Key) && previous != null && previous.unitTurnOrder.Contains(adjPair.Key)) {
				BattleUnitSerializable bus = previous.battleUnits[adjPair.Key];
				HexCoordinates gridPos = new HexCoordinates(bus.gridX, bus.gridZ);
				em.ForcePosition(gridPos);
			}
			// Read after that snap, so the first event starts from the previous turn's tile, and
			// later events start from where the earlier move ended (FinishMoves snaps those).
			HexCoordinates startPos = HexCoordinates.FromPosition(em.transform.localPosition);
			// LINEAR and FALL move by actualMovement over miniEventTiming, with FALL passing true.
			// INSTANT uses the same target with duration 1. FORCE moves smoothly by the force
			// vector. Any other move type sets up no move.
			switch (adjustment.tileAdjustment.moveType) {

			case MoveType.LINEAR:
				HexCoordinates endPos = adjustment.tileAdjustment.actualMovement.newHexCoordinates(startPos);
				em.translator.SetUpLinearMove(endPos, 0, miniEventTiming);
				break;
			case MoveType.INSTANT:
				endPos = adjustment.tileAdjustment.actualMovement.newHexCoordinates(startPos);
				em.translator.SetUpLinearMove(endPos, 0, 1);
				break;
			case MoveType.FORCE:
				endPos = adjustment.tileAdjustment.force.newHexCoordinates(startPos);
				Debug.Log("miniEventTiming: " + miniEventTiming);
				em.translator.SetUpSmoothMove(endPos, 0, miniEventTiming);
				break;
			case MoveType.FALL:
				endPos = adjustment.tileAdjustment.actualMovement.newHexCoordinates(startPos);
				em.translator.SetUpLinearMove(endPos, 0, miniEventTiming, true);
				break;
			}
			// The facing changes only when the adjustment carries one; otherwise the entity keeps
			// its direction.
			if (adjustment.tileFacing != null) {
				em.hexDirection = (DirectionUtility.sideHexagonDirections)adjustment.tileFacing;
			}
			// Ability animations start only with the turn's first event, because
			// AnimateMiniEventsUpTo set miniEventPos to 0 just before this call.
			if (miniEventPos == 0) {
				var ebs = em.battleEntity;
				if (adjustment is AbilityAdjustment) {
					em.currentAnimation = ebs.lastAnimation;
					em.StartAnimation(ebs.lastAnimation.ToString(), 0, 1, speedFactor);
					if (ebs is BattleUnitSerializable) {
						BattleUnitSerializable bus = (BattleUnitSerializable)ebs;
						BattleUnitManager bum = (BattleUnitManager)em;
						AbilityInstance bai = bus.AbilityToAnimate();
						if (bai != null) {
							// The ability is marked as animated before its own override runs.
							bai.animateMe = false;
							bai.UnitAnimateOverride(bum);
						}
					}
				}
			}
			// Cast tiles are highlighted unless fog of war is on and the entity's tile, taken from
			// its data, is hidden from the local player.
			if (!(PlayerController._instance != null && ms.gameSettings.fogOfWar &&
				!PlayerController._instance.visibleTiles.Contains(new HexCoordinates(em.battleEntity.gridX, em.battleEntity.gridZ)))) {
				// make tiles that got cast upon by the mini event appear up to the point the animation does the effect
				adjustment.AddTileHighlights(CastTiles(), true);
			}

			// Each adjustment then adds its own finishing touches to the entity.
			adjustment.PostAdjustmentAnimate(em);
		}
	}
	/// <summary>
	/// Settles an event once the next one starts: it shows the objects the event created and pauses
	/// update particles. A dissipating object that is still tracked has its tiles highlighted and
	/// is destroyed at once. -1, passed before the first event, does nothing.
	/// </summary>
	public void PostAnimateMiniEvent(int miniEventPosition) {
		if (miniEventPosition < 0)
			return;
		foreach (var adjPair in GetLastTurnMiniEvents()[miniEventPosition].tierOneAdjustments) {
			TierOneAdjustment adjustment = adjPair.Value;
			foreach (var objectTuple in adjustment.newObjects) {
				InitMapObject(objectTuple.Item2, objectTuple.Item1);
			}
			if (battleObjects.ContainsKey(adjPair.Key) && battleObjects[adjPair.Key] != null) {
				AbilityObjectManager aom = battleObjects[adjPair.Key].GetComponent<AbilityObjectManager>();
				GameObject obj = battleObjects[adjPair.Key];
				if (adjustment is ObjectUpdateAdjustment && aom.updateParticleSystem != null) {
					aom.updateParticleSystem.Pause();
				}
				if (adjustment is DissipateAdjustment) {
					adjustment.AddTileHighlights(CastTiles(), true);
					DestroyImmediate(obj);
					battleObjects.Remove(adjPair.Key);
				}
			}
		}
	}
	// This occurs either when the clock decays to 0 or one of its patterns is done
	void MTLEnd() {
		// Settles the turn whether or not its animation finished: notices first, then any events
		// left unplayed, then cleanup. With 4 events and both positions at 1, events 2 and 3 start
		// in turn. lastMiniEventPos then becomes 3, and PostTurnAnimate(3) finishes event 3 plus
		// the damage and deaths of every event.
		ShowNotices();
		if (sim.latestMiniEventsPerUnit != null && sim.latestMiniEventsPerUnit.Count > 0) {
			//if the MTL has ended, but you have not been seeking animations
			if (GetLastTurnMiniEvents().Count > lastMiniEventPos && lastMiniEventPos >= 0) {
				// The clock reset before leapfrogged animations finished: flush the tail
				// of the current instance, post-animating every remaining event (this
				// removes map objects that dissipated since)
				if (miniEventPos >= 0) {
					AnimateMiniEventsUpTo(GetLastTurnMiniEvents().Count - 1);
					lastMiniEventPos = miniEventPos;
				}
				PostTurnAnimate(lastMiniEventPos);
			}
			// Afterwards the scene holds only objects the battle data still has, the cast tiles
			// are gone and living units' effects are redrawn.
			DropStaleMapObjects();
			ClearCastTiles();
			foreach (var pair in battleUnits) {
				if (pair.Value.GetComponent<BattleUnitManager>().battleUnit.health > 0) {
					pair.Value.GetComponent<BattleUnitManager>().effectsManager.Refresh();
				}
			}
			if (PlayerController._instance != null) {
				PlayerController._instance.RefreshVisibleTiles();
			}
		}
		// Both positions return to -1 in every case, ready for the next turn.
		miniEventPos = -1;
		lastMiniEventPos = -1;
	}
	// Combat text reported by the simulation: healing over time, damage shields...
	void ShowNotices() {
		// Nothing is shown after a win or during fast-forward. Notices about units not in
		// battleData are dropped, and without a player controller every notice counts as visible.
		if (stopAnimating || sim.fastForwarding) {
			return;
		}
		foreach (var notice in sim.GetLastTurnNotices()) {
			BattleUnitSerializable subject;
			if (battleData.battleUnits.TryGetValue(notice.unitId, out subject)) {
				bool visible = true;
				if (PlayerController._instance != null) {
					visible = PlayerController._instance.visibleTiles.Contains(new HexCoordinates(subject.gridX, subject.gridZ));
				}
				// Notices float at a height of 50, in orange, for 0.9 of minimumMoveTimerMax.
				InstantiateCombatText(notice.text, subject, abilityCombatNumberContainer, new Color(1.0f, 0.6f, 0.2f), sim.minimumMoveTimerMax * 0.9f, 50, visible);
			}
		}
	}
	/// <summary>
	/// A text is shown once per unit, turn and text. If a child named "unitId turn text
	/// &lt;text&gt;" is already in the container, the call returns, so identical notices never
	/// stack.
	/// </summary>
	public void InstantiateCombatText(string text, BattleUnitSerializable unit, GameObject container,
		Color color, float timer, int height, bool visible) {
		var damageText = unit.unitId + " " + battleData.turnCounter + " text " + text;
		foreach (Transform child in container.transform) {
			if (damageText.Equals(child.gameObject.name)) {
				return;
			}
		}
		var combatNumber = Instantiate(combatNumberPrefab, container.transform);
		combatNumber.name = damageText;
		combatNumbers.Add(combatNumber);
		var actualCombatNum = combatNumber.GetComponentInChildren<CombatNumber>();
		foreach (var cr in combatNumber.GetAllComponentsInChildren<CanvasRenderer>()) {
			// Hidden only when fog of war is on and the unit is unseen; otherwise visible is
			// ignored.
			cr.SetAlpha((ms.gameSettings.fogOfWar && !visible) ? 0 : ms.internalSettings.combatNumberAlpha);
		}
		actualCombatNum.damageText.resizeTextForBestFit = false;
		actualCombatNum.damageText.fontSize = 14;
		actualCombatNum.damageText.horizontalOverflow = HorizontalWrapMode.Overflow;
		actualCombatNum.damageText.verticalOverflow = VerticalWrapMode.Overflow;
		actualCombatNum.damageText.text = text;
		actualCombatNum.damageText.color = color;
		actualCombatNum.battleUnit = GameObject.Find("Units/" + unit.unitId);
		actualCombatNum.height = height;
		actualCombatNum.timer = timer;
		actualCombatNum.delay = 0;
		actualCombatNum.container = container;
	}
	/* How a floating combat number relates to the local player: numbers that involve
	 * one of their own units are MINE, everything else is OTHERS - spectators get NONE. */
	public CombatNumber.Relevance CombatNumberRelevance(int defenderId, int attackerId) {
		BattlePlayerSerializable me;
		// Returns NONE when there is no player controller or when its player id is not in
		// battlePlayers. Time damage passes -1 as the attacker, so there only the defender can
		// make the result MINE.
		if (PlayerController._instance == null || !battlePlayers.TryGetValue(PlayerController._instance.playerId, out me)) {
			return CombatNumber.Relevance.NONE;
		}
		foreach (var unit in me.units) {
			if (unit.unitId == defenderId || unit.unitId == attackerId) {
				return CombatNumber.Relevance.MINE;
			}
		}
		return CombatNumber.Relevance.OTHERS;
	}

	/// <summary>
	/// Numbers are merged per defender, turn and kind within a container. The child named
	/// "defenderId turn kind" gets the new amount added, or a new child is made. On a merge,
	/// relevance can only rise to MINE, never fall back. Colour, height and timer are reset, so the
	/// number's lifetime restarts with each added hit.
	/// </summary>
	public void InstantiateCombatNumber(float damage, BattleUnitSerializable defender, int attackerId, GameObject container,
		Color color, float timer, int height, bool visible, string kind = "leader") {
		var relevance = CombatNumberRelevance(defender.unitId, attackerId);
		var damageText = defender.unitId + " " + battleData.turnCounter + " " + kind;
		var defenderGameObject = GameObject.Find("Units/" + defender.unitId);
		GameObject combatNumber = null;
		CombatNumber actualCombatNum = null;
		bool sumDamage = false;
		string displayedDamage = "";
		foreach (Transform child in container.transform) {
			if (damageText.Equals(child.gameObject.name)) {
				combatNumber = child.gameObject;
				actualCombatNum = combatNumber.GetComponentInChildren<CombatNumber>();
				sumDamage = true;
				break;
			}
		}
		if (sumDamage) {
			actualCombatNum.damage += damage;
			if (relevance == CombatNumber.Relevance.MINE) {
				actualCombatNum.relevance = relevance;
			}
		} else {
			combatNumber = Instantiate(combatNumberPrefab, container.transform);
			combatNumber.name = damageText;
			actualCombatNum = combatNumber.GetComponentInChildren<CombatNumber>();
			combatNumbers.Add(combatNumber);
			actualCombatNum.damage = damage;
			actualCombatNum.relevance = relevance;
		}
		if (combatNumber != null) {
			// Under fog of war an unseen number is transparent. Otherwise it takes the alpha its
			// CombatNumber reports.
			if (ms.gameSettings.fogOfWar && !visible) {
				foreach (var cr in combatNumber.GetAllComponentsInChildren<CanvasRenderer>()) {
					cr.SetAlpha(0);
				}
			} else {
				foreach (var cr in combatNumber.GetAllComponentsInChildren<CanvasRenderer>()) {
					cr.SetAlpha(actualCombatNum.ShownAlpha());
				}
			}
		}
		// Uses the "n" format with the user's decimal places: 1234.56 with 1 place reads "1,234.6"
		// in an English culture.
		displayedDamage = actualCombatNum.damage.ToString("n" + ms.userSettings.combatNumberRoundingPlace);
		actualCombatNum.battleUnit = defenderGameObject;
		actualCombatNum.damageText.text = displayedDamage;
		actualCombatNum.damageText.color = color;
		actualCombatNum.height = height;
		actualCombatNum.timer = timer;
		actualCombatNum.delay = 0;
		actualCombatNum.container = container;
	}
	/// <summary>
	/// Redraws the battle after a rollback. When the last acting turn has mini events, units are
	/// posed as they stood at that turn's boundary so its animation can be replayed on top.
	/// Otherwise battleData is shown as it is.
	/// </summary>
	void RebuildView() {
		BattleSerializable stateThisTurn = null;
		var miniEvents = GetLastTurnMiniEvents();
		if (miniEvents.Count > 0) {
			// Left null when the simulation kept no state for that turn, in which case battleData
			// is used instead.
			sim.gameStates.TryGetValue(sim.lastActingTurn, out stateThisTurn);
		}
		WipeEverything();
		HardInitUnits();
		foreach (var pair in battleData.battleUnits) {
			if (battleData.unitTurnOrder.Contains(pair.Key)) {
				var actual = pair.Value;//The unit as the sim (now) knows it
				// The boundary state must contain every unit in the current turn order, or the
				// indexer throws.
				var shown = stateThisTurn != null ? stateThisTurn.battleUnits[pair.Key] : actual;//pose at the turn boundary (== actual when no events are reconstructed)
				EnableUnit(pair.Key, shown.health > 0);
				BattleUnitManager bum = getBattleUnitManager(pair.Key);
				// A unit that was dead at the boundary lies on the body tile it has now.
				bum.ForcePosition(shown.health > 0 ? new HexCoordinates(shown.gridX, shown.gridZ) : actual.BodyTile());
				bum.hexDirection = shown.hexDirection;
				bum.FreezeAnimationPose(shown.health > 0 ? shown.lastAnimation : AnimationType.DEATH);
				if (shown.health <= 0) {
					PostDeath(pair.Key);
				} else if (actual.health > 0) {
					bum.effectsManager.Refresh();
				}
			}
		}
		// Visibility is refreshed before map objects are made, because InitMapObject hides objects
		// the player cannot see.
		if (PlayerController._instance != null) {
			PlayerController._instance.RefreshVisibleTiles();
		}
		foreach (var pair in (stateThisTurn != null ? stateThisTurn : battleData).battleObjects) {
			AbilityObjectSerializable shown = pair.Value;
			AbilityObjectSerializable identity = shown;
			if (stateThisTurn != null) {
				AbilityObjectSerializable actual;
				// The current object stands in when it still has the same ability type, which
				// keeps the instance that is later compared by reference. Otherwise, an object
				// without a parent takes the current battleData unit whose boundary copy lists it
				// in mapObjects.
				if (battleData.battleObjects.TryGetValue(pair.Key, out actual) && actual.abilityType == shown.abilityType) {
					identity = actual;
				} else if (identity.parent == null) {
					//recover the object's parent from its owner's object list
					foreach (BattleUnitSerializable bus in stateThisTurn.battleUnits.Values) {
						if (bus.mapObjects.Contains(pair.Key)) {
							identity.parent = battleData.battleUnits[bus.unitId];
						}
					}
				}
			}
			// Objects whose parent cannot be found are not drawn, because InitMapObject needs the
			// parent's team.
			if (identity.parent != null) {
				InitMapObject(identity, new HexCoordinates(shown.gridX, shown.gridZ));
			}
		}
		foreach (var pair in battleData.battleUnits) {
			if (battleData.unitTurnOrder.Contains(pair.Key)) {
				RefreshPremovePreview(pair.Key);
			}
		}
		if (PlayerController._instance != null) {
			PlayerController._instance.AfterRefreshBattle();
			PlayerController._instance.handleInputThisFrame = false;
		}
		// Time damage taken during the MTL phase is drawn again on the active unit, as
		// OnTimeDamageDealt would have shown it.
		if (battleData.levelPhase == BattleSerializable.LevelPhaseType.MTL && sim.timeDamageTaken > 0) {
			var active = getActiveBattleUnitManager();
			bool visible = PlayerController._instance == null || PlayerController._instance.visibleTiles.Contains(new HexCoordinates(active.battleUnit.gridX, active.battleUnit.gridZ));
			InstantiateCombatNumber(sim.timeDamageTaken, active.battleUnit, -1, timeDamageCombatNumberContainer, Color.red, sim.minimumMoveTimerMax * 0.5f, 20, visible);
		}
	}
	// Replays the elapsed frames onto the freshly rebuilt view. When a running
	// animation ended during the replay, the combat numbers it created are aged
	// by the time that has passed since, and removed once they have run out.
	void SeekAnimation(BattleSimulation.RollbackResume resume) {
		// Both positions start at -1, so the replay animates the turn's events from the first one.
		miniEventPos = -1;
		lastMiniEventPos = -1;
		float time = 0;
		bool running = false;
		int numbersBefore = 0;
		float animationEndedAt = -1;// latest millisecond at which a running time mechanic wore off
		int endNumbersFrom = 0;
		int endNumbersTo = 0;
		// The first callback records whether the mechanic is running and how many numbers exist.
		// Each step adds its milliseconds and advances the view. On the first step after which the
		// minimum move timer is no longer positive, it records that time and the range of numbers
		// created since the first callback.
		resume.Seek(() => {
			// this segment ends the animation: remember what exists just beyond it
			running = sim.minimumMoveTimer > 0;
			numbersBefore = combatNumbers.Count;
		}, step => {
			time += step;
			if (running && sim.minimumMoveTimer <= 0) {
				running = false;
				animationEndedAt = time;
				endNumbersFrom = numbersBefore;
				endNumbersTo = combatNumbers.Count;
			}
			AdvanceView(step);
		});
		// With 900 ms elapsed in the animation and the mechanic ending at 600, the numbers created
		// during it lose 300 ms: one with a timer of 250 is destroyed, and one with 450 keeps 150.
		if (animationEndedAt >= 0) {
			// only the part of the elapsed frames that really ran the mechanic may decay it
			float ticked = resume.animationElapsed - animationEndedAt;
			for (int i = endNumbersFrom; i < endNumbersTo; i++) {
				GameObject cnObj = combatNumbers[i];
				var combatNum = cnObj != null ? cnObj.GetComponentInChildren<CombatNumber>() : null;
				if (combatNum != null) {
					combatNum.timer -= ticked;
					if (combatNum.timer <= 0) {
						DestroyImmediate(cnObj);
					}
				}
			}
		}
	}
	// Snaps the still-running mini event's movements to their end poses and stops
	// them, so a newly started animation reads correct starting positions.
	void FinishMoves() {
		// Units and map objects are handled alike. Destroyed entries and entities without a
		// translator are skipped.
		var units = new List<GameObject>(battleUnits.Values);
		units.AddRange(battleObjects.Values);
		foreach (var go in units) {
			EntityManager em = go != null ? go.GetComponent<EntityManager>() : null;
			if (em != null && em.translator != null) {
				em.translator.PreSetupMove();
				em.translator.duration = 0;
			}
		}
	}
	// Elapses the view of every active unit and object by the given milliseconds.
	void AdvanceView(float milliseconds) {
		// Inactive entities do not advance, such as units outside the turn order that
		// HardInitUnits left disabled.
		foreach (var pair in battleUnits) {
			if (pair.Value != null && pair.Value.activeInHierarchy) {
				pair.Value.GetComponent<EntityManager>().AdvanceView(milliseconds);
			}
		}
		foreach (var pair in battleObjects) {
			if (pair.Value != null && pair.Value.activeInHierarchy) {
				pair.Value.GetComponent<EntityManager>().AdvanceView(milliseconds);
			}
		}
	}

	/// <summary>
	/// Shows a unit as dead. Its body stays active with the death animation while its indicator,
	/// effects and panel are hidden. The ghosts learn of the death, and the simulation records a
	/// DEATH event for the unit.
	/// </summary>
	public void PostDeath(int unitId) {
		debugLog.Log("killing unit " + unitId + " on turn: " + battleData.turnCounter + " on moveTimer: " + sim.moveTimer);
		//for now, there's basically no meaning to when the next animation starts, as there is no post death animation
    	GameObject unit = GameObject.Find("Units").transform.Find(unitId.ToString()).gameObject;
		GameObject teamIndicator = unit.transform.Find("TeamIndicator").gameObject;
		GameObject effectsManager = GameObject.Find("Effects").transform.Find(unitId.ToString()).gameObject;
    	GameObject aboveUnitPanel = GameObject.Find("UIManager/UICanvas/AboveUnitPanels").transform.Find(unitId.ToString()).gameObject;
		teamIndicator.SetActive(false);
		effectsManager.SetActive(false);
		aboveUnitPanel.SetActive(false);
    	unit.GetComponent<BattleUnitManager>().currentAnimation = AnimationType.DEATH;
		ghosts.DeathShown(unitId);
		sim.AddToPastEvents(unitId, BattleConstants.BATTLE_EVENTS.DEATH);
	}

	//hides and re-adds the arrows/circles around the units for intentions - you hide this when you hit the space bar to cascade unit animations faster on screen, and when the round advances
	public void RefreshPremovePreview(int unitId) {
		// Only ever draws; it removes no previews. The simulation's PremoveChanged event also
		// calls it directly.
		BattleUnitManager bum = getBattleUnitManager(unitId);
		if (ShowsNextTurn(bum.battleUnit)) {
			bum.ShowPremove(grid, this);
		}
	}
	bool ShowsNextTurn(BattleUnitSerializable unit) {
		// A unit's intentions are shown when it is on the same team as the local player's current
		// unit, which must have a GameObject.
		if (PlayerController._instance == null) {
			return true; // spectators see everybody's intentions
		}
		var actingUnit = getBattleUnitManager(PlayerController._instance.currentUnitId).battleUnit;
		return battleData.GetTeamFromUnit(actingUnit) == battleData.GetTeamFromUnit(unit);
	}
	/// <summary>
	/// Each overload sets its own id and tooltip type, then makes the same LoadAbility call with
	/// the extra text.
	/// </summary>
	public void ShowTooltipPanel(AbilityUtility.AbilityEnum abilityId, string additionalText) {
		tooltipPanel.showMe = true;
		tooltipDisplay.abilityType = abilityId;
		tooltipDisplay.tooltipType = Tooltip.typeOfTooltip.ABILITY;
		tooltipDisplay.LoadAbility(additionalText);
	}
	public void ShowTooltipPanel(AbilityUtility.PassiveEnum passiveId, string additionalText) {
		tooltipPanel.showMe = true;
		tooltipDisplay.passiveType = passiveId;
		tooltipDisplay.tooltipType = Tooltip.typeOfTooltip.PASSIVE;
		tooltipDisplay.LoadAbility(additionalText);
	}
	public void ShowTooltipPanel(EffectUtility.EffectEnum effectId, string additionalText) {
		tooltipPanel.showMe = true;
		tooltipDisplay.effectType = effectId;
		tooltipDisplay.tooltipType = Tooltip.typeOfTooltip.EFFECT;
		tooltipDisplay.LoadAbility(additionalText);
	}
	public void HideTooltipPanel() {
		// Only clears showMe.
		tooltipPanel.showMe = false;
	}
}
