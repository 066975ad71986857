/*
 * Runs the client side of a game lobby and the hand-off from lobby to battle. Outgoing traffic
 * goes through Send, which writes to the socket online and, offline, passes the message to
 * OfflineLobby and feeds its replies back into OnIncomingData, so both modes share one dispatcher.
 * Lobby messages replace gameSettings, gameLobbyXML and playerId and rebuild the lobby UI. A fresh
 * game state sets isGameStarted and loads the battle scene. FixedUpdate then calls BattleInit on
 * every tick until the LevelManager exists; BattleInit spawns the battle components, wires a
 * network helper or a single-player courier, and replays game messages held in earlyGameMessages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;
using GameCommons;
using GameCommons.Unity;

public class TyrantGameAndLobbyClient : TyrantClient<GeneralNetworkingMessage,GeneralNetworkingMessage>
{
    /// <summary>
    /// Set by the constructor and by the instance setter; the getter creates an instance only when
    /// this is null.
    /// </summary>
    private static TyrantGameAndLobbyClient _instance;
    
	/// <summary>
	/// Decides whether the unit picker's choice adds a new unit or edits the unit in currentUnitId.
	/// </summary>
	public enum PlayerChooseType {ADD,EDIT};
	

	public GameSettings gameSettings;
    public HexCellDataList hexGridData;
    public BattleSerializable battleData;
    /// <summary>
    /// Chat rows; HandleChatMessages appends every row it creates to this list.
    /// </summary>
    public List<GameObject> messages;

	/// <summary>
	/// Set by ReceiveFreshGameState. FixedUpdate uses it to choose between watching the lobby
	/// socket and calling BattleInit.
	/// </summary>
	public bool isGameStarted;
	/// <summary>
	/// Set at the end of BattleInit, which stops FixedUpdate from calling it again.
	/// </summary>
	public bool isGameInitialized;

    /// <summary>
    /// Created only online, in BattleInit. While it is null, HandleGameMessage holds game messages
    /// in earlyGameMessages instead of passing them on.
    /// </summary>
    public SaltGameClientHelper clientHelper;

    OfflineLobby offline;                     // set when playing vs. the AI
    CustomSettingsManager csm;               // the create-game screen's settings panel
    /// <summary>
    /// Prefabs loaded by Start from Resources; they stay null until Start has run.
    /// </summary>
    GameObject unassignedPlayerPrefab;
	GameObject teamPlayerPrefab;
    GameObject teamContainerPrefab;
	GameObject lobbyUnitPrefab;
    GameObject playerControllerPrefab;
    GameObject cursorManagerPrefab;
    GameObject playerUIPrefab;
    GameObject clientHelperPrefab;
    GameObject debugMultiplayerPrefab;
    GameObject initializerPrefab;
		
	/// <summary>
	/// Scene objects found by path in Start. The lobby rows that RefreshLobbyUI builds are parented
	/// here.
	/// </summary>
	GameObject unassignedPanel;
	GameObject spectatorPanel;
    GameObject flagsPanel;

	/// <summary>
	/// Host-only controls found in Start; RefreshLobbyUI shows or hides them on every rebuild.
	/// </summary>
	GameObject teamDropdownObj;
	GameObject addTeamButtonObj;	
	GameObject readyButtonObj;
	GameObject unreadyButtonObj;
	GameObject lockButtonObj;
	GameObject unlockButtonObj;
	GameObject startGameButtonObj;

	/// <summary>
	/// Every lobby row and team container that RefreshLobbyUI builds is added here, and all of them
	/// are destroyed at the start of the next rebuild.
	/// </summary>
	public List<GameObject> refreshableObjs;
	public GameObject draggablePlayer;
	public bool isHost;
	public bool isReady;
	/// <summary>
	/// Reset to -1 by SetPortAndIP and replaced when UPDATE_PLAYER_ID arrives; offline it comes
	/// from OfflineLobby.
	/// </summary>
	public int playerId;
	public bool isDraggingPlayer;
    /// <summary>
    /// A non-empty secret makes OnConnect treat this client as host. It is also sent with every
    /// MOVE_PLAYER request.
    /// </summary>
    public string secret;
    /// <summary>
    /// Sent in the message field of the login packet.
    /// </summary>
    public string lobbyPassword;

    GameObject messageContainer;
    /// <summary>
    /// HandleChatMessages records the scroll position here and raises evaluateScrollbar when the
    /// view is near the bottom or a large batch arrives.
    /// </summary>
    float lastScrollRectVertPosition;
    bool evaluateScrollbar;
    ScrollRect scrollRect;
    InputField chatInputField;
    
    /// <summary>
    /// Latest lobby state from the server, replaced on each UPDATE_LOBBY_STATE; SetPortAndIP starts
    /// it empty.
    /// </summary>
    public GameLobbyXML gameLobbyXML;
	/// <summary>
	/// This client's own player and team entries, taken from gameLobbyXML by RefreshLobbyUI when
	/// playerMap holds playerId.
	/// </summary>
	LobbyPlayer lobbyPlayer;
	public LobbyTeam lobbyTeam;
	
	/// <summary>
	/// The unit that the next EDIT choice applies to; set by ClickEditUnit.
	/// </summary>
	public int currentUnitId;
	public PlayerChooseType playerChooseType = PlayerChooseType.ADD;
    
    // Gameplay messages that can arrive before the run screen exists.
    List<GameMessage> earlyGameMessages = new List<GameMessage>();

    // The game type this client asked for, so the request goes out once.
    string requestedGameType;
    /// <summary>
    /// Rules hash last announced in chat to a non-host, so repeated settings updates with the same
    /// rules don't repeat the notice.
    /// </summary>
    string announcedRules;

    /// <summary>
    /// Shown in chat by CheckBaseContent and as an error by ClickReady when the player tries to
    /// ready anyway.
    /// </summary>
    const string BASE_CONTENT_DIFFERS =
        "Your game's ability scripts don't match the server's, so you can't ready: " +
        "update the game, or use Verify in the launcher.";
    /// <summary>
    /// Makes the mismatch notice and the forced unready happen once per mismatch; it is cleared
    /// when the content matches again.
    /// </summary>
    bool toldBaseContentDiffers;
    
    private TyrantGameAndLobbyClient()
	{
		_instance = this;
	}
	
	/// <summary>
	/// Returns the stored instance, creating one on first access when none has registered itself.
	/// </summary>
	public static TyrantGameAndLobbyClient instance
	{
		get 
		{
			if (_instance == null)
			{
				_instance = new TyrantGameAndLobbyClient();
			}
			return _instance;
		}
		
		set
		{
			_instance = value;
		}
	}
	
	/// <summary>
	/// Besides taking the IP, this resets playerId and the lobby state, so a new connection starts
	/// with no stale player or teams, and caches the settings panel.
	/// </summary>
	public override void SetPortAndIP()
	{
		ip = masterSettings.clientSettings.matchMakingClient.ip;
		playerId = -1;
		gameLobbyXML = new GameLobbyXML();
        csm = GameObject.Find("main canvas/main panel/right panel/game lobby panel/CreateGameCanvas").GetComponent<CustomSettingsManager>();
	}
	
	/// <summary>
	/// Before the battle starts, a connected socket that drops shows one error: socketReady is
	/// cleared so the check fails on the next ticks. After the start, BattleInit is retried on each
	/// tick until it finishes.
	/// </summary>
	public override void FixedUpdate()
	{
		base.FixedUpdate();
        if (!isGameStarted)
        {
            if (socketReady && !socket.Connected)
            {
                MainLobbyManager.ShowErrorCanvas("Disconnected from game.");
                MainLobbyManager.HideLobbyCanvas();
                socketReady = false;
            }
        }
        else
        {
            if (!isGameInitialized)
            {
				BattleInit();
            }
        }

    }

    // "Play vs. the AI" with the lobby's rules and map: the client plays one seat and an
    // in-process game plays the rest.
    public void StartOffline(GameSettings gs, HexCellDataList map)
    {
        // Settings and the settings panel are looked up here because SetPortAndIP may not have
        // run. CloseSocket drops any online lobby, so replies come only from the offline lobby.
        masterSettings = GameObject.Find("Settings").GetComponent<MasterSettings>();
        csm = GameObject.Find("main canvas/main panel/right panel/game lobby panel/CreateGameCanvas").GetComponent<CustomSettingsManager>();
        CloseSocket();

        offline = new OfflineLobby(gs, map, masterSettings.userSettings.playerName);
        playerId = offline.playerId;
        isHost = true;
        // Cleared so flags left over from an earlier battle can't make FixedUpdate skip
        // BattleInit.
        isGameStarted = isGameInitialized = false;

        // OnConnect normally sets up the chat references, and it doesn't run offline.
        MainLobbyManager.ShowChatChannel("Game");
        scrollRect = GameObject.Find("main canvas/main panel/left panel/chat panel/Game/chat scroll view").GetComponent<ScrollRect>();
        messageContainer = GameObject.Find("main canvas/main panel/left panel/chat panel/Game/chat scroll view/Viewport/chat messages");

        // The opening replies, such as settings and lobby state, go through OnIncomingData exactly
        // as server messages would.
        Deliver(offline.Open());
    }

    /// <summary>
    /// Offline, the replies are handled synchronously, so OnIncomingData has already run for every
    /// reply by the time Send returns.
    /// </summary>
    public override void Send(GeneralNetworkingMessage output)
    {
        if (offline == null) { base.Send(output); return; }
        Deliver(offline.Handle(output));
    }

    /// <summary>
    /// Replies are handled in list order, one OnIncomingData call each.
    /// </summary>
    void Deliver(List<GeneralNetworkingMessage> replies)
    {
        foreach (GeneralNetworkingMessage m in replies) OnIncomingData(m);
    }

    /// <summary>
    /// Called on each FixedUpdate after the battle scene load begins. It returns early until the
    /// scene's LevelManager exists, and the settings assignment above repeats on each of those
    /// calls.
    /// </summary>
    void BattleInit()
    {
        MasterSettings ms = GameObject.Find("Settings").GetComponent<MasterSettings>();
        ms.gameSettings = gameSettings;
        ms.gameSettings.Refreshmaps();

        GameObject levelManager = GameObject.Find("LevelManager");
        if (levelManager == null)
        {
            Debug.Log("loading level...");
            return;
        }

        // The instances are named because other code finds them by name; for example,
        // HandleGameMessage looks up "DebugMultiplayer" to record messages.
        GameObject cursorManager = Instantiate(cursorManagerPrefab);
        GameObject playerController = Instantiate(playerControllerPrefab);
        GameObject debugMultiplayer = Instantiate(debugMultiplayerPrefab);
        GameObject initializer = Instantiate(initializerPrefab);

        cursorManager.name = "CursorManager";
        playerController.name = "PlayerController";
        debugMultiplayer.name = "DebugMultiplayer";
        initializer.name = "Initializer";

        BattleComponentInitializer bci = initializer.GetComponent<BattleComponentInitializer>();

        playerController.GetComponent<PlayerController>().playerId = playerId;

        GameObject uiManager = GameObject.Find("UIManager/UICanvas");
        BattleManager bm = levelManager.GetComponent<BattleManager>();
        PlayerController pc = playerController.GetComponent<PlayerController>();
        bm.battleData = battleData;

        CourierUnityHolder courierUI = GameObject.Find("PlayerLevelCourier").GetComponent<CourierUnityHolder>();

        // Offline, the battle runs without a network client and takes its bots from the offline
        // lobby. The courier reuses an existing SinglePlayerLevelCourier or adds one.
        if (offline != null)
        {
            bm.isNetworkedClient = false;
            bm.bots = offline.BattleBots();

            SinglePlayerLevelCourier spc = courierUI.GetComponent<SinglePlayerLevelCourier>();
            if (spc == null) spc = courierUI.gameObject.AddComponent<SinglePlayerLevelCourier>();
            spc.pc = pc;
            courierUI.plc = spc;
        }
        else
        {
            // Online, the helper gets a reference back to this client and acts both as the
            // battle's network client and as the courier.
            GameObject helper = Instantiate(clientHelperPrefab);
            helper.name = "ClientHelper";
            clientHelper = helper.GetComponent<SaltGameClientHelper>();
            clientHelper.tlc = this;

            bm.isNetworkedClient = true;
            bm.networkClient = clientHelper;
            courierUI.plc = clientHelper;
        }

        Instantiate(playerUIPrefab, uiManager.transform).name = "PlayerUI";

        // The map is loaded before bci.Start so the components it starts see the grid.
        GameObject.Find("Hex Grid").GetComponent<HexGrid>().LoadMap(hexGridData);

        bci.Start();
        // Set before the replay so FixedUpdate won't call BattleInit again.
        isGameInitialized = true;

        // Game messages that arrived while this run screen was still loading go to the
        // helper now.
        if (offline != null) return;
        // The helper is started before the buffered messages reach it. They are replayed in
        // arrival order, and the buffer is cleared so none is handled twice.
        clientHelper.EnsureStarted();
        foreach (GameMessage gm in earlyGameMessages) clientHelper.HandleGameMessageFirstTime(gm);
        earlyGameMessages.Clear();
    }
    
    /// <summary>
    /// Unity start-up. It must run before any lobby refresh, because RefreshLobbyUI and
    /// AddPinnedButton use the prefabs and objects found here. GameObject.Find returns null for a
    /// path that doesn't match the scene, and the GetComponent calls chained on it then throw.
    /// </summary>
    public void Start()
	{	
		refreshableObjs = new List<GameObject>();

        unassignedPlayerPrefab = Resources.Load("Prefab/UnassignedPlayer") as GameObject;
        teamPlayerPrefab = Resources.Load("Prefab/TeamPlayer") as GameObject;
        teamContainerPrefab = Resources.Load("Prefab/Team Flag") as GameObject;
        lobbyUnitPrefab = Resources.Load("Prefab/LobbyUnit") as GameObject;
        playerControllerPrefab = Resources.Load("Prefab/BattleComponents/PlayerController") as GameObject;
        cursorManagerPrefab = Resources.Load("Prefab/BattleComponents/CursorManager") as GameObject;
        playerUIPrefab = Resources.Load("Prefab/BattleComponents/PlayerUI") as GameObject;
        clientHelperPrefab = Resources.Load("Prefab/BattleComponents/ClientHelper") as GameObject;
        debugMultiplayerPrefab = Resources.Load("Prefab/BattleComponents/DebugMultiplayer") as GameObject;
        initializerPrefab = Resources.Load("Prefab/BattleComponents/Initializer") as GameObject;

        flagsPanel = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/Flags Panel");
		unassignedPanel = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/UnassignedPanel/Scroll View/Viewport/Content");
		spectatorPanel = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/SpectatorsPanel/Scroll View/Viewport/Content");

        chatInputField = GameObject.Find("main canvas/main panel/left panel/chat panel/chat input field").GetComponent<InputField>();

        teamDropdownObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/HostButtons/team dropdown");
		addTeamButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/HostButtons/add team button");
		
		Button unassignedButton = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/unassigned button").GetComponent<Button>();
		Button spectatorButton = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/spectators button").GetComponent<Button>();
		// These two buttons move the local player to the unassigned or spectator list without
		// opening the unit picker.
		unassignedButton.GetComponent<Button>().onClick.AddListener(()=>{ClickTeamFlagNoCharacterSelect(TeamUtility.TeamType.UNASSIGNED);});
		spectatorButton.GetComponent<Button>().onClick.AddListener(()=>{ClickTeamFlagNoCharacterSelect(TeamUtility.TeamType.SPECTATOR);});
		
		readyButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/ready button");
		unreadyButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/unready button");
		lockButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/HostButtons/lock button");
		unlockButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/HostButtons/unlock button");
		startGameButtonObj = GameObject.Find("main canvas/main panel/right panel/game lobby panel/LobbyCanvas/LobbyPanel/HostButtons/start game button");
	}
	
	/// <summary>
	/// Sends the player name to the lobby server as the first login packet.
	/// </summary>
	protected override void OnConnect()
	{
		LobbyMessage lm = new LobbyMessage();
        lm.name = masterSettings.userSettings.playerName;
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE;
		
		// Host status here depends only on whether a secret was set; RefreshLobbyUI later
		// overwrites isHost with the server's view.
		isHost = false;
		
        if (!string.IsNullOrEmpty(secret))
        {
            isHost = true;
        }

		lm.secret = secret;
		lm.message = lobbyPassword;
		
		Send(new GeneralNetworkingMessage(lm));

        // The chat references are fetched after the Game channel is shown, and HandleChatMessages
        // uses them.
        MainLobbyManager.ShowChatChannel("Game");
		scrollRect = GameObject.Find("main canvas/main panel/left panel/chat panel/Game/chat scroll view").GetComponent<ScrollRect>();
		messageContainer = GameObject.Find("main canvas/main panel/left panel/chat panel/Game/chat scroll view/Viewport/chat messages");

	}
	
	/// <summary>
	/// Any message that arrives before the battle hides the waiting canvas. Chat and lobby messages
	/// are acted on only in the master room scene and are dropped elsewhere; game messages are
	/// always handled.
	/// </summary>
	public override void OnIncomingData(GeneralNetworkingMessage input)
	{
		Scene thisScene = SceneManager.GetActiveScene();

		if (!isGameStarted)
		{
			MainLobbyManager.HideWaitingCanvas();		
		}

        Debug.Log("tyrantGameAndLobbyClient onIncomingData() input: " + input.ToXML());
		switch (input.messageType)
		{
			case NetworkingConstants.MESSAGE_TYPES.ChatMessages:
				ChatMessages cm = (ChatMessages)input.contents;
                if (thisScene.name.Equals("SALTMasterRoom"))
				{
					HandleChatMessages(cm);
				}								
			break;
			
			case NetworkingConstants.MESSAGE_TYPES.LobbyMessage:
				LobbyMessage lm = (LobbyMessage)input.contents;

                if (thisScene.name.Equals("SALTMasterRoom"))
				{
					HandleLobbyMessage(lm);
				}
			break;			
			
			case NetworkingConstants.MESSAGE_TYPES.GameMessage:
				Debug.Log("handing game message");
				GameMessage gm = (GameMessage)input.contents;
                HandleGameMessage(gm);
			break;			
		}
	}

	/// <summary>
	/// Joins the team but leaves the unit picker closed.
	/// </summary>
	public void ClickTeamFlagNoCharacterSelect(TeamUtility.TeamType teamType)
	{
		MovePlayerToTeam(playerId,teamType);
	}

	/// <summary>
	/// Joining a team opens the picker in ADD mode, so picking a unit right after adds it to the
	/// new team.
	/// </summary>
	public void ClickTeamFlag(TeamUtility.TeamType teamType)
	{		
		MovePlayerToTeam(playerId,teamType);
		playerChooseType = PlayerChooseType.ADD;
		MainLobbyManager.ShowPlayerChooseCanvas();	
	}

	/// <summary>
	/// Sends an add or an edit according to the mode set by the last click, then closes the picker
	/// either way.
	/// </summary>
	public void ClickPickUnit(JobUtility.JobEnum job,GenderUtility.GenderEnum gender)
	{
		switch (playerChooseType)
		{
			case PlayerChooseType.ADD:
				RequestAddPlayer(job,gender);
			break;
            
            case PlayerChooseType.EDIT:                
                RequestEditPlayer(job,gender,currentUnitId);
			break;
		}
		MainLobbyManager.HidePlayerChooseCanvas();
	}

	public void ClickEditUnit(int unitId)
	{
		currentUnitId = unitId;
		playerChooseType = PlayerChooseType.EDIT;
		MainLobbyManager.ShowPlayerChooseCanvas();
	}

	public void ClickAddUnit()
	{
		playerChooseType = PlayerChooseType.ADD;
		MainLobbyManager.ShowPlayerChooseCanvas();
	}

	public void ClickRemoveUnit(int unitId)
	{
		RequestRemovePlayer(unitId);		
	}

	// NETWORK
	
	// requests the lobby server to add a player for this client
	private void RequestAddPlayer(JobUtility.JobEnum job, GenderUtility.GenderEnum gender)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.message = ((int)job).ToString() + " " + ((int)gender).ToString();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT;
		
		Send(new GeneralNetworkingMessage(lm));
		
	}
	
    // Requests the server to edit the target player.
	private void RequestEditPlayer(JobUtility.JobEnum job, GenderUtility.GenderEnum gender, int unitId)
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.name = unitId.ToString();
		lm.message = ((int)job).ToString() + " " + ((int)gender).ToString();

		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.EDIT_UNIT;
		
		Send(new GeneralNetworkingMessage(lm));
		
	}
	

	// Requests the lobby server to remove a player for the client
	private void RequestRemovePlayer(int unitId)
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.name = unitId.ToString();

		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_UNIT;
		
		Send(new GeneralNetworkingMessage(lm));		
	}
	

    // Requests the server to add a new team.
	private void RequestAddTeam(TeamUtility.TeamType team)
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.message = ((int)team).ToString();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ADD_TEAM;
		
		Send(new GeneralNetworkingMessage(lm));
	}	

    // Requests the server to remove a team.
	private void RequestRemoveTeam(TeamUtility.TeamType team)
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.message = ((int)team).ToString();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_TEAM;
		
		Send(new GeneralNetworkingMessage(lm));
	}

	// Asks the server for a computer player on a team.
	private void RequestAddBot(TeamUtility.TeamType team, BotDifficulty difficulty)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT;
		lm.message = ((int)team).ToString();
		lm.name = ((int)difficulty).ToString();
		Send(new GeneralNetworkingMessage(lm));
	}

	// Asks the server to remove a computer player.
	private void RequestRemoveBot(int botPlayerId)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_BOT;
		lm.name = botPlayerId.ToString();
		Send(new GeneralNetworkingMessage(lm));
	}

	// Changes what a computer player plays like.
	private void RequestBotDifficulty(int botPlayerId, BotDifficulty difficulty)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SET_BOT_DIFFICULTY;
		lm.name = botPlayerId.ToString();
		lm.message = ((int)difficulty).ToString();
		Send(new GeneralNetworkingMessage(lm));
	}

	/// <summary>
	/// The next difficulty, in the order a click moves through them.
	/// </summary>
	static BotDifficulty NextDifficulty(BotDifficulty difficulty)
	{
		return (BotDifficulty)(((int)difficulty + 1) %
			Enum.GetValues(typeof(BotDifficulty)).Length);
	}

	/// <summary>
	/// Clones the host's add-team button as a template, so Start must have found it. The clone is
	/// activated even when the template is hidden, and ignoreLayout keeps a layout group on the
	/// parent from moving it.
	/// </summary>
	UnityEngine.UI.Button AddPinnedButton(Transform parent, string label, Vector2 anchor,
		Vector2 offset, float width, float height, UnityEngine.Events.UnityAction onClick)
	{
		GameObject obj = Instantiate(addTeamButtonObj, parent);
		obj.name = label + " button";
		obj.SetActive(true);

		LayoutElement layout = obj.GetComponent<LayoutElement>();
		if (layout == null) layout = obj.AddComponent<LayoutElement>();
		layout.ignoreLayout = true;

		RectTransform rt = obj.GetComponent<RectTransform>();

		// These buttons are pinned to the edges of their containers rather than laid out.
		// A width of 0 stretches from one side to the other.
		rt.pivot = anchor;
		// With width 0, anchor (0.5, 0) and offset (4, 4): the anchors span x from 0 to 1 at the
		// bottom, sizeDelta.x is -8 so the button is inset 4 on each side, and offset.x becomes 0,
		// leaving only the 4 upward shift.
		if (width > 0)
		{
			rt.anchorMin = rt.anchorMax = anchor;
			rt.sizeDelta = new Vector2(width, height);
		}
		else
		{
			rt.anchorMin = new Vector2(0, anchor.y);
			rt.anchorMax = new Vector2(1, anchor.y);
			rt.sizeDelta = new Vector2(-2 * Mathf.Abs(offset.x), height);
			offset.x = 0;
		}
		rt.anchoredPosition = offset;

		Text text = obj.GetComponentInChildren<Text>();
		text.text = label;
		text.fontSize = 12;
		text.resizeTextForBestFit = false;
		text.alignment = TextAnchor.MiddleCenter;

		Button button = obj.GetComponent<Button>();
		// A fresh event replaces whatever handlers the clone carried from the template, so a click
		// runs only onClick.
		button.onClick = new Button.ButtonClickedEvent();
		button.onClick.AddListener(onClick);

		return button;
	}
	
	// requests the lobby server to start the game
	public void ClickStartGame()
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.START_GAME;
		
		Send(new GeneralNetworkingMessage(lm));		
	}
	
	// requests the lobby server to create a new team
	public void ClickAddTeam()
	{
		// The options are the inactive team names written by RefreshLobbyUI, so Enum.Parse turns
		// the chosen text back into the team type. The selection returns to the first entry
		// afterwards.
		Dropdown dropdown = teamDropdownObj.GetComponent<Dropdown>();
		Dropdown.OptionData selection = dropdown.options[dropdown.value];		
		
		TeamUtility.TeamType selectedTeamType = (TeamUtility.TeamType) System.Enum.Parse(typeof(TeamUtility.TeamType), selection.text); 

		RequestAddTeam(selectedTeamType);
		dropdown.value = 0;
	}

    // requests the lobby server to remove a team
    public void ClickRemoveTeam(TeamUtility.TeamType team)
    {
        RequestRemoveTeam(team);
    }

    // requests the lobby to list the player as ready
    public void ClickReady()
    {
        // A player can't ready onto rules he doesn't have, or under ability scripts
        // that differ from the server's; this says why.
        if (gameSettings != null && gameSettings.ContentMissing)
        {
            MainLobbyManager.ShowErrorCanvas("The custom rules " + gameSettings.gameTypeName +
                " are still downloading.");
            return;
        }
        if (gameSettings != null && gameSettings.BaseContentDiffers)
        {
            MainLobbyManager.ShowErrorCanvas(BASE_CONTENT_DIFFERS);
            return;
        }

        RequestReady();
    }

    // requests the lobby to list the player as unready
    public void ClickUnready()
    {
        RequestUnready();
    }

    // requests the lobby to list the player as ready
    private void RequestReady()
    {
        LobbyMessage lm = new LobbyMessage();
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.READY;

        Send(new GeneralNetworkingMessage(lm));
    }

    // requests the lobby to list the player as unready
    private void RequestUnready()
    {
        LobbyMessage lm = new LobbyMessage();
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UNREADY;

        Send(new GeneralNetworkingMessage(lm));
    }

    /// <summary>
    /// Dispatches on the lobby function. LOBBY_CREATED and any function not listed here do nothing.
    /// </summary>
    void HandleLobbyMessage(LobbyMessage input)
    {
        Debug.Log("handling lobby message: " + input);

        switch (input.networkingFunction)
        {

            // receive settings and transition to Lobby
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS:
                ReceiveSettingsFromLobbyServer(input);
                break;

            // receive updated settings
            case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS:
                ReceiveUpdateSettingsFromLobbyServer(input);
                break;

            // receive the playerId for this client.
            case NetworkingConstants
            .NETWORK_FUNCTIONS.UPDATE_PLAYER_ID:
                playerId = int.Parse(input.message);
                break;

            // receive updated lobby xml
            case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_LOBBY_STATE:
                ReceiveFreshLobbyState(input);
                break;

            case NetworkingConstants.NETWORK_FUNCTIONS.GAME_TYPE:
                ReceiveGameType(input);
                break;

            case NetworkingConstants.NETWORK_FUNCTIONS.ERROR:
                MainLobbyManager.ShowErrorCanvas(input.message);
                break;

            case NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED:
                break;
        }
    }

    /// <summary>
    /// Makes sure the game's custom rules are here: the host uploads them, other players
    /// are told about them or ask the server for them.
    /// </summary>
    void EnsureGameType(GameSettings gs)
    {
        // The base content check runs first, so it applies even to games on base rules.
        CheckBaseContent(gs);

        if (string.IsNullOrEmpty(gs.gameTypeHash)) return;   // base rules: nothing to send

        GameTypePackage package = GameTypeLibrary.Find(gs.gameTypeHash);

        // Rules found locally: a host re-uploads them on every settings message; a non-host gets
        // one chat notice per rules hash.
        if (package != null)
        {
            // Hosts upload their own rules, so late joiners and refreshers can get them.
            if (isHost)
            {
                LobbyMessage upload = new LobbyMessage();
                upload.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPLOAD_GAME_TYPE;
                upload.contents = package;
                Send(new GeneralNetworkingMessage(upload));
            }
            else if (announcedRules != gs.gameTypeHash)
            {
                announcedRules = gs.gameTypeHash;
                ShowSystemLine("This game uses " + DescribeRules(package) + ".");
            }
            return;
        }

        // requestedGameType stops the same hash from being requested on every settings update.
        // ReceiveGameType clears it when the package arrives.
        if (requestedGameType == gs.gameTypeHash) return;   // already asked

        // This game uses rules this client doesn't have: ask the server for them, and
        // keep the player out of the ready state until they arrive.
        requestedGameType = gs.gameTypeHash;
        ShowSystemLine("This game uses the custom rules " + gs.gameTypeName + ". Downloading them from the host...");
        RequestUnready();

        LobbyMessage request = new LobbyMessage();
        request.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.REQUEST_GAME_TYPE;
        request.message = gs.gameTypeHash;
        Send(new GeneralNetworkingMessage(request));
    }


    /// <summary>
    /// Notices when this client's ability scripts aren't the ones the game is running.
    /// </summary>
    void CheckBaseContent(GameSettings gs)
    {
        // A match clears the latch, so a later mismatch is reported again.
        if (!gs.BaseContentDiffers)
        {
            toldBaseContentDiffers = false;
            return;
        }

        Debug.Log("base content " + ContentSource.Base.Hash + " isn't the server's " +
            gs.baseContentHash);

        if (!toldBaseContentDiffers)
        {
            toldBaseContentDiffers = true;
            ShowSystemLine(BASE_CONTENT_DIFFERS);
            RequestUnready();
        }
    }


    // Custom rules arrived from the host.
    void ReceiveGameType(LobbyMessage input)
    {
        // A package whose hash no longer matches the current settings is dropped, for example when
        // the host switched rules while the download was in flight.
        GameTypePackage package = input.contents as GameTypePackage;
        if (package == null || gameSettings == null) return;
        if (package.Hash() != gameSettings.gameTypeHash) return;   // not these rules anymore

        GameTypeLibrary.Add(package, alsoSave: true);

        requestedGameType = null;
        // The settings reload their content before the panel shows them, and the lobby is rebuilt
        // so the rows reflect the new rules.
        gameSettings.ReloadContent();
        csm.LoadSettings(gameSettings);

        if (gameLobbyXML != null) RefreshLobbyUI(gameLobbyXML);
        ShowSystemLine("Downloaded " + DescribeRules(package) + " (saved in Custom\\Download).");
    }

    /// <summary>
    /// Builds the chat phrase, skipping empty parts: name "X", no author and description "Y" give
    /// "the custom rules X: Y".
    /// </summary>
    static string DescribeRules(GameTypePackage package)
    {
        string text = "the custom rules " + package.name;
        if (!string.IsNullOrEmpty(package.author)) text += " by " + package.author;
        if (!string.IsNullOrEmpty(package.description)) text += ": " + package.description;
        return text;
    }

    // A notice in this client's own chat log.
    void ShowSystemLine(string text)
    {
        // The notice is shown in the local log only; nothing is sent.
        ChatMessage cm = new ChatMessage();
        cm.message = text;
        HandleChatMessages(new ChatMessages(cm));
    }

    /// <summary>
    /// Handing off gamemessages from TyrantGameAndLobbyClient to clientHelper in battleMap
    /// </summary>
    /// <param name="gm"></param>
    public void HandleGameMessage(GameMessage gm)
    {
        // When a DebugMultiplayer object exists, every incoming game message is recorded under the
        // current battle frame, which needs BattleManager._instance to be set.
        GameObject debugMulti = GameObject.Find("DebugMultiplayer");

        if (debugMulti != null)
        {
            DebugActionSaver debug = debugMulti.GetComponent<DebugActionSaver>();
            DebugAction da = new DebugAction();
            da.gm = gm;
            da.frame = BattleManager._instance.frame;
            da.debugActionType = DebugAction.DebugActionType.SERVERMESSAGE;
            debug.AddDebugAction(da.frame, da);
        }

        if (gm.networkingFunction == NetworkingConstants.NETWORK_FUNCTIONS.SEND_FRESH_GAME_STATE)
        {
            ReceiveFreshGameState(gm);
        }
        else
        {
            // Before BattleInit creates the helper, messages are held and replayed later in the
            // same order.
            if (clientHelper == null) earlyGameMessages.Add(gm);
            else clientHelper.HandleGameMessageFirstTime(gm);
        }
    }

    /// <summary>
    /// Will call the battle setter after the fresh game state is sent.  
    /// </summary>
    /// <param name="gm"></param>
    private void ReceiveFreshGameState(GameMessage gm)
    {
        // Only the first fresh state counts; later copies are ignored once the battle has started.
        if (!isGameStarted && !isGameInitialized)
        {
            isGameStarted = true;
            // The scene load begins before the data is stored. BattleInit reads battleData and
            // hexGridData later, once FixedUpdate finds the LevelManager.
            SceneMaster.GoToBattle();

            battleData = (BattleSerializable) gm.contents;
            hexGridData = (HexCellDataList) gm.contents2;
        }
    }

    /// <summary>
    /// Unlike the first settings message, an update also replaces hexGridData from contents2.
    /// </summary>
    private void ReceiveUpdateSettingsFromLobbyServer(LobbyMessage input)
    {
        gameSettings = (GameSettings) input.contents;
        hexGridData = (HexCellDataList) input.contents2;

        csm.LoadSettings(gameSettings);
        EnsureGameType(gameSettings);
        KeepMap(input);
    }

    // Keeps a map received from the server, so it's there when battle begins (the battle
    // refreshes its maps).  Offline games keep nothing.
    void KeepMap(LobbyMessage input)
    {
        if (offline != null) return;
        MapLibrary.KeepReceived(input.contents2 as HexCellDataList);
    }

    private void ReceiveFreshLobbyState(LobbyMessage input)
    {
        // PostLoadInit runs before anything reads the new state.
        gameLobbyXML = (GameLobbyXML)input.contents;
        gameLobbyXML.PostLoadInit();
        RefreshLobbyUI(gameLobbyXML);
	}
	
	// helper function for refreshing the lobby UI
	private void UnassignedPlayerObjInit(GameObject playerObj, LobbyPlayer lb, LobbyTeam lt)
	{
		// The row's component stores the player id, and the row is registered for destruction on
		// the next refresh.
		playerObj.GetComponentInChildren<Text>().text = lb.playerName;
		playerObj.GetComponent<UnassignedLobbyPlayer>().playerId = lb.playerId;
		refreshableObjs.Add(playerObj);		
	}
	
	// helper function for refreshing the lobby UI
	private void PlayerObjInit(GameObject playerObj, LobbyPlayer lb, LobbyTeam lt)
	{		
		UnassignedPlayerObjInit(playerObj,lb,lt);

        // The host gets bot controls: a button that moves to the next difficulty and an X button.
        // Other players see the difficulty added to the bot's name instead.
        if (lb.isBot)
        {
            if (isHost)
            {
                // Copied so every closure captures its own player's id.
                int botId = lb.playerId;

                // clicking the difficulty cycles to the next one; X clears the seat
                BotDifficulty next = NextDifficulty(lb.botDifficulty);
                AddPinnedButton(playerObj.transform, LobbyBots.DifficultyName(lb.botDifficulty),
                    Vector2.zero, new Vector2(4, 4), 60f, 18f,
                    () => RequestBotDifficulty(botId, next));
                AddPinnedButton(playerObj.transform, "X", Vector2.zero, new Vector2(66, 4), 20f, 18f,
                    () => RequestRemoveBot(botId));
            }
            else
            {
                playerObj.GetComponentInChildren<Text>().text = lb.playerName + " (" +
                    LobbyBots.DifficultyName(lb.botDifficulty) + ")";
            }
        }

        // The listener is always added, and the checks below decide whether the button stays
        // visible.
        GameObject addUnitButton = playerObj.transform.Find("Add Button").gameObject;
		addUnitButton.GetComponent<Button>().onClick.AddListener(()=>{ClickAddUnit();});
		
		playerObj.transform.Find("ReadyShade").gameObject.SetActive(lb.isReady);
		
		GameObject lobbyUnitsObj = playerObj.transform.Find("LobbyUnits").gameObject;
		
		if (lb.playerId != playerId)
		{
			addUnitButton.SetActive(false);
		}
		foreach (LobbyUnit lu in lb.lobbyUnits)
		{			
			GameObject obj = Instantiate(lobbyUnitPrefab, lobbyUnitsObj.transform);
			
			GameObject deleteButton = obj.transform.Find("Delete").gameObject;
			GameObject editButton = obj.transform.Find("Edit").gameObject;
			Button editButtonButton = editButton.gameObject.GetComponent<Button>();
			
			LobbyUnitDisplay lud = obj.GetComponent<LobbyUnitDisplay>();
			
			editButton.SetActive(false);
			deleteButton.SetActive(false);
			
			// master display logic
			if (lt.teamType == lobbyTeam.teamType)
			{
				editButton.SetActive(true);
				editButtonButton.interactable = false;
				lud.lobbyUnit = lu;
				lud.Refresh();
				
				// local player edit/remove logic
				
				if (lb.playerId == playerId)
				{				
					// The local player's host and ready flags are refreshed from the server's row.
					isHost = lb.isHost;
					isReady = lb.isReady;
					
					if (!isReady)
					{
						editButtonButton.interactable = true;
						editButton.GetComponent<Button>().onClick.AddListener(()=>{ClickEditUnit(lu.unitId);});
						
						
						// The delete button needs at least two units, so a player always keeps
						// one.
						if (lb.lobbyUnits.Count > 1)
						{
							deleteButton.SetActive(true);
							deleteButton.GetComponent<Button>().onClick.AddListener(()=>{ClickRemoveUnit(lu.unitId);});
						}
						// The add button hides once the player reaches the cap or the team has
						// four units; for example, unitsPerPlayer 3 with 3 units hides it.
						if (lb.lobbyUnits.Count >= gameSettings.unitsPerPlayer || gameLobbyXML.GetTotalUnitsForTeam(lt.teamType) >= 4)
						{
							addUnitButton.SetActive(false);
						}
					}
					else
					{
						addUnitButton.SetActive(false);						
					}
				}
			}
		}
		// The canvas and the layout group are rebuilt at once so the new unit rows are placed in
		// this frame.
		Canvas.ForceUpdateCanvases();
		VerticalLayoutGroup layoutGroup = lobbyUnitsObj.GetComponent<VerticalLayoutGroup>();
		layoutGroup.enabled = false;
		layoutGroup.enabled = true;
		layoutGroup.SetLayoutVertical();
	}

	public void ClickLockTeamsButton()
	{		
		RequestLockTeams();
	}

	public void ClickUnlockTeamsButton()
	{		
		RequestUnlockTeams();
	}	

	private void RequestLockTeams()
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.LOCK_TEAMS;
		
		Send(new GeneralNetworkingMessage(lm));	
	}
	
	private void RequestUnlockTeams()
	{
		LobbyMessage lm = new LobbyMessage();		
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UNLOCK_TEAMS;
		
		Send(new GeneralNetworkingMessage(lm));	
	}
	
	/// <summary>
	/// The target player id goes in the name field and the team integer in the message field; the
	/// secret is attached too.
	/// </summary>
	public void MovePlayerToTeam(int playerId, TeamUtility.TeamType teamType)
	{	
		LobbyMessage lm = new LobbyMessage();		
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.MOVE_PLAYER;
		lm.message = ((int)teamType).ToString();
		lm.secret = secret;
		lm.name = playerId.ToString();
		Debug.Log("client requesting playerid:" + playerId.ToString() + "color:" + teamType.ToString());

		Send(new GeneralNetworkingMessage(lm));	
	}
	
	public void ClickSettingsButton()
	{
		MainLobbyManager.ShowCreateGameCanvas();
	}
	
	
	/// <summary>
	/// Destroys every row from the last rebuild and builds the lists again from the given state.
	/// Destroy takes effect at the end of the frame, so the old and new rows exist together until
	/// then.
	/// </summary>
	private void RefreshLobbyUI(GameLobbyXML gameLobbyXML)
	{
		foreach (GameObject obj in refreshableObjs)
		{
			Destroy(obj);
		}		
		refreshableObjs.Clear();		
		
		foreach (LobbyPlayer lp in gameLobbyXML.unassignedTeam.teamPlayers)
		{
			GameObject obj = Instantiate(unassignedPlayerPrefab, unassignedPanel.transform);
			UnassignedPlayerObjInit(obj,lp,gameLobbyXML.unassignedTeam);
		}

		foreach (LobbyPlayer lp in gameLobbyXML.spectatorTeam.teamPlayers)
		{
			GameObject obj = Instantiate(unassignedPlayerPrefab, spectatorPanel.transform);
			UnassignedPlayerObjInit(obj,lp,gameLobbyXML.spectatorTeam);
		}

		// playing UI
		if (gameLobbyXML.playerMap.ContainsKey(playerId))
		{
			lobbyPlayer = gameLobbyXML.playerMap[playerId];
			lobbyTeam = gameLobbyXML.GetLobbyTeamFromPlayerId(playerId);
			isReady = lobbyPlayer.isReady;
			isHost = lobbyPlayer.isHost;
			
			// init the teams within their containers
			foreach (LobbyTeam lt in gameLobbyXML.activePlayableTeams)
			{
				
				Sprite teamFlag = TeamsMeta.instance.teamMap[lt.teamType].flagSprite;
				GameObject container = Instantiate(teamContainerPrefab, flagsPanel.transform);
				container.transform.Find("button").GetComponent<Image>().sprite = teamFlag;
                // 4 units per team.
                int totalUnitsOnTeam = gameLobbyXML.GetTotalUnitsForTeam(lt.teamType);

                Button flagButton = container.transform.Find("button").GetComponent<Button>();
                flagButton.onClick.AddListener(() => { ClickTeamFlag(lt.teamType); });
				// For example, an unlocked team with 3 units and a player who isn't ready gives a
				// clickable flag; 4 units, a lock or being ready disables it.
				flagButton.interactable = !lt.locked && totalUnitsOnTeam < 4 && !isReady;

				GameObject removeButton = container.transform.Find("remove button").gameObject;
				removeButton.SetActive(false);
				
				// The remove button appears only for the host and only while more than two teams
				// are active.
				if (gameLobbyXML.activePlayableTeams.Count > 2 && isHost)
				{	
					removeButton.SetActive(true);
					removeButton.GetComponent<Button>().onClick.AddListener(()=>{ClickRemoveTeam(lt.teamType);});
				}
				
				container.GetComponentInChildren<LobbyPlayerContainer>().team = lt.teamType;
				refreshableObjs.Add(container);
				GameObject layoutContainer = container.transform.Find("Panel").gameObject;
				
				foreach (LobbyPlayer lp in lt.teamPlayers)
				{
					GameObject obj = Instantiate(teamPlayerPrefab, layoutContainer.transform);
					PlayerObjInit(obj,lp,lt);
                }

                // The host can fill a team's empty seats with computer players.
                if (isHost && totalUnitsOnTeam < 4 && gameLobbyXML.playerMap.Count < gameSettings.players)
                {
                    TeamUtility.TeamType team = lt.teamType;
                    AddPinnedButton(container.transform, "+ Add bot", new Vector2(0.5f, 0),
                        new Vector2(4, 4), 0, 20f, () => RequestAddBot(team, BotDifficulty.HARD));
                }

                // The ready buttons are recomputed on each pass through the team loop, and every
                // pass gives the same result.
                readyButtonObj.SetActive(false);
                unreadyButtonObj.SetActive(false);
				
				if (isReady)
				{
					unreadyButtonObj.SetActive(true);
                }
                else if (lobbyPlayer.lobbyUnits.Count > 0)
				{
					readyButtonObj.SetActive(true);
				}
			}
			
			//end teams

			// build host buttons
			addTeamButtonObj.SetActive(false);			
			// All host controls are hidden first and shown again only for the host.
			teamDropdownObj.SetActive(false);
			lockButtonObj.SetActive(false);
			unlockButtonObj.SetActive(false);
			startGameButtonObj.SetActive(false);
			
			if (isHost)
			{
				addTeamButtonObj.SetActive(true);
				teamDropdownObj.SetActive(true);
				lockButtonObj.SetActive(true);
				unlockButtonObj.SetActive(true);
				startGameButtonObj.SetActive(true);
			}
			
			Dropdown dropdown = teamDropdownObj.GetComponent<Dropdown>();			
			List<Dropdown.OptionData> options = dropdown.options;
			// The options are rebuilt from the inactive teams, with enum names as text for
			// ClickAddTeam to parse.
			options.Clear();			
			foreach (LobbyTeam ilt in gameLobbyXML.inactivePlayableTeams)
			{
				Dropdown.OptionData od = new Dropdown.OptionData();
				od.image = TeamsMeta.instance.teamMap[ilt.teamType].flagSprite;
				od.text = ilt.teamType.ToString();
				options.Add(od);
			}
			dropdown.RefreshShownValue();
			
			// With no inactive team to add, or for a non-host, the add controls stay hidden.
			if ((gameLobbyXML.inactivePlayableTeams.Count <= 0 || !isHost))
			{
				addTeamButtonObj.SetActive(false);
				teamDropdownObj.SetActive(false);
			}
			
		}
		
		// end build host buttons
	}

    /// <summary>
    /// Drops whatever this lobby was playing on, so the main menu's lobby is usable again.
    /// </summary>
    public void ClickLeaveGame()
    {
        // Clearing offline first makes any later Send go to the socket path.
        offline = null;
        CloseSocket();
        MainLobbyManager.RemoveChatChannel("Game");
        MainLobbyManager.HideLobbyCanvas();
        MainLobbyManager.HidePlayerChooseCanvas();
        MainLobbyManager.HideCreateGameCanvas();
    }

	
	/// <summary>
	/// Adds one chat row per message to the Game channel container found in OnConnect or
	/// StartOffline.
	/// </summary>
	private void HandleChatMessages(ChatMessages input)
	{		
        Debug.Log("handling chat message: " + input);
        
		foreach (ChatMessage cm in input.chatMessageList)
		{	
			GameObject message = Instantiate(MainLobbyManager._instance.messagePrefab, messageContainer.transform);
			message.GetComponentInChildren<InputField>().text = cm.ToUIString();
			messages.Add(message);
			
			lastScrollRectVertPosition = scrollRect.verticalNormalizedPosition;
			
			// For example, a position of 0.05 raises the flag, and so does any batch of more than
			// ten messages, whatever the position.
			if (lastScrollRectVertPosition <= 0.1f
				|| input.chatMessageList.Count > 10)
			{
				evaluateScrollbar = true;
			}
			
		}
	}

	 /// <summary>
	 /// The create-game panel's settings go to the server. When the rules are found in the local
	 /// library, they are uploaded in a message sent before the settings message.
	 /// </summary>
	 public void ApplyNewSettingsButton()
    {
        GameSettings gs = csm.getFreshGameSettings();

        MainLobbyManager.HideCreateGameCanvas();
        GameTypePackage rules = GameTypeLibrary.Find(gs.gameTypeHash);
        if (rules != null)
        {
            LobbyMessage upload = new LobbyMessage();
            upload.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPLOAD_GAME_TYPE;
            upload.contents = rules;
            Send(new GeneralNetworkingMessage(upload));
        }

        LobbyMessage lm = new LobbyMessage();
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS;
        lm.contents = gs;
        lm.contents2 = csm.mapData;

        Send(new GeneralNetworkingMessage(lm));
    }
	
    /// <summary>
    /// Whitespace-only input is ignored, but the text is sent untrimmed and the field is cleared
    /// after sending.
    /// </summary>
    public void SendButton()
    {
       string message = chatInputField.text;

       if(string.IsNullOrEmpty(message.Trim()))
        {
            return;
        }

        ChatMessage chatMessage = new ChatMessage();

        chatMessage.message = message;
        chatMessage.name = masterSettings.userSettings.playerName;

        Send(new GeneralNetworkingMessage(chatMessage));
        
        chatInputField.text = "";
    }

    /// <summary>
    /// The first settings message after joining leaves hexGridData as it is and keeps the map
    /// through KeepMap, then switches the screens to the lobby.
    /// </summary>
    private void ReceiveSettingsFromLobbyServer(LobbyMessage input)
    {
        Debug.Log("received new settings from lobby server");

        gameSettings = (GameSettings)input.contents;

        csm.LoadSettings(gameSettings);
        EnsureGameType(gameSettings);
        KeepMap(input);

        MainLobbyManager.ShowLobbyCanvas();
        MainLobbyManager.HideWaitingCanvas();
        MainLobbyManager.HideCreateGameCanvas();
        MainLobbyManager.HideJoinCustomGameCanvas();
    }
}
