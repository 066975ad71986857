/*
 * Runs one game's pre-match lobby and then its battle on a Unity server, and quits the process
 * when its idle or host-absent timeouts run out. Client messages arrive through OnIncomingMessage,
 * which sends chat, lobby and in-battle messages to separate handlers; lobby handlers change the
 * shared GameLobbyXML and then push each client its own masked lobby view. The host (gameCreator)
 * alone may change settings, teams, bots, custom rules and start the game, and the host role goes
 * to the first client whose secret matches hostId. FixedUpdate drives the phases in order: a 4000
 * ms countdown, then BattleInit builds the simulation and hands in-battle messages to
 * SaltGameServerHelper. The companion TyrantMatchMakingLobbyClient component supplies settings,
 * grid data and the host id, and hears about player counts and game start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class TyrantGameAndLobbyServer : TyrantServer<GeneralNetworkingMessage, GeneralNetworkingMessage>, IGameMessageSender
{
    /// <summary>
    /// Seconds left before the server quits for inactivity; counted down every FixedUpdate and set
    /// back to the configured value on each incoming message.
    /// </summary>
    public float timeoutReset;
    /// <summary>
    /// Seconds left before the server quits because the host is absent; held at the configured
    /// value while gameCreator is among the connected clients.
    /// </summary>
    public float timeoutEmpty;
    /// <summary>
    /// Countdown in milliseconds: set to 4000 when the host starts the game, and a value above zero
    /// blocks a second start request.
    /// </summary>
    public float gameStartTimer;
    /// <summary>
    /// The phase flags advance in one direction: isGameStarting during the countdown, then
    /// isGameStarted, then isGameInitialized once BattleInit has run.
    /// </summary>
    public bool isGameStarting;
    public bool isGameStarted;
    public bool isGameInitialized;
    /// <summary>
    /// Last whole second announced in chat during the countdown, so each second is posted only
    /// once.
    /// </summary>
    public int currentGameStartSecond;

    // networking stuff
    SaltGameServerHelper saltGameServerHelper;

    // settings
    public GameSettings gameSettings;
    /// <summary>
    /// Map cell data sent to clients alongside gameSettings and turned into the battle map in
    /// BattleInit.
    /// </summary>
    public HexCellDataList hexGridData;

    // pass code for judging
    public string secret;

    // client that will receive the host role
    public string hostId;

    // cache chatMessages
    ChatMessages chatMessages;

    /// <summary>
    /// Most chat messages kept in the history that is replayed to joining clients; read from the
    /// chat server config in SetPort.
    /// </summary>
    int initialMessageCount;

    // client that is actually the host
    public TyrantServerClient gameCreator;

    // clients that have requested custom rules we don't have yet, and are awaiting them
    readonly List<TyrantServerClient> waitingForGameType = new List<TyrantServerClient>();

    /// <summary>
    /// Created empty in SetPort.
    /// </summary>
    public Dictionary<int, List<GameMessage>> perPlayerGameMessageQueue;

    /// <summary>
    /// Created lazily by the first OnClientConnect, because SetPort resets it to null.
    /// </summary>
    public GameLobbyXML gameLobbyXML; // party lobby and game lobby
    LobbyBots lobbyBots; // AI players in the game lobby. Null for most child classes.

    /// <summary>
    /// Per-tick order matters: timeouts first, then the countdown, and BattleInit runs on the same
    /// tick in which CountDown sets isGameStarted. The finally block ticks the battle helper in
    /// milliseconds even if base.FixedUpdate throws.
    /// </summary>
    public override void FixedUpdate()
    {
        CheckTimeout();
        if (isGameStarting)
        {
            CountDown();
        }
        if (isGameStarted && !isGameInitialized)
        {
            BattleInit();
        }
        try
        {
            base.FixedUpdate();
        }
        finally
        {
            if(saltGameServerHelper != null)
            {
                saltGameServerHelper.Tick(Time.deltaTime * 1000);
            }
        }

    }

    /// <summary>
    /// Passes straight through to the lobby's own check, which the start handler uses to refuse
    /// with an error about inactive players or players without units.
    /// </summary>
    protected bool CanStartGame()
    {
        return gameLobbyXML.CanStartGame();
    }

    /// <summary>
    /// Builds the lobby, bot manager, settings and grid on the first connect, since SetPort leaves
    /// them null. Later connects find them set and change nothing here. The bot manager's random
    /// seed comes from Environment.TickCount.
    /// </summary>
    protected override bool OnClientConnect(TyrantServerClient c)
    {
        // call the base class OnClientConnect
        base.OnClientConnect(c);

        if (gameLobbyXML == null)
        {
            gameLobbyXML = new GameLobbyXML();
            gameLobbyXML.ServerInit();
            lobbyBots = new LobbyBots(gameLobbyXML, Environment.TickCount);
        }

        // One random team is added per configured team; for example gameSettings.teams = 3 gives
        // three AddRandomTeam calls.
        if (gameSettings == null)
        {
            gameSettings = GetComponent<TyrantMatchMakingLobbyClient>().gameSettings;
            for (int t = 0; t < gameSettings.teams; t++)
            {
                gameLobbyXML.AddRandomTeam();
            }
        }

        if (hexGridData == null)
        {
            hexGridData = GetComponent<TyrantMatchMakingLobbyClient>().gridData;
        }

        return true;
    }

    /// <summary>
    /// One-time server setup: reads the port, timeouts and chat history size, and clears the lobby
    /// objects so OnClientConnect rebuilds them.
    /// </summary>
    protected override void SetPort()
    {
        gameSettings = transform.gameObject.GetComponent<TyrantMatchMakingLobbyClient>().gameSettings;

        // set the window resolution
        Screen.SetResolution(800, 600, false);

        // create the chat messages
        chatMessages = new ChatMessages();
        perPlayerGameMessageQueue = new Dictionary<int, List<GameMessage>>();

        // setup the port for the server from the command line arguments
        int parsedPort = 0;
        // The value after the last "--port" argument wins; with no such argument the port stays 0.
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Equals("--port"))
            {
                parsedPort = Convert.ToInt32(args[i + 1]);
            }
        }
        port = parsedPort;

        // set the timeouts
        timeoutEmpty = serverSettings.lobbyServer.timeoutEmpty;
        timeoutReset = serverSettings.lobbyServer.timeoutReset;

        // set the initial message count from the config
        initialMessageCount = serverSettings.chatServer.initialMessageCount;

        // No host until a client sends the matching secret in SetClientName.
        gameCreator = null;

        // these need to be initialized by the builders!
        gameLobbyXML = null;
        gameSettings = null;
        hexGridData = null;
    }

    /// <summary>
    /// Trims the chat history before handling each message, and refreshes the inactivity timeout. A
    /// LobbyException thrown by any handler becomes an ERROR lobby message sent only to the sending
    /// client. Message types it does not know are dropped.
    /// </summary>
    protected override void OnIncomingMessage(TyrantServerClient c, GeneralNetworkingMessage message)
    {
        HandleCachedChatMessages();    

        // reset the server close timeout since we got a new message
        timeoutReset = serverSettings.lobbyServer.timeoutReset;

        try
        {
            switch (message.messageType)
            {
                case NetworkingConstants.MESSAGE_TYPES.ChatMessage:
                    ChatMessage dataCM = (ChatMessage)message.contents;
                    HandleChatMessage(c, dataCM);
                    break;
                case NetworkingConstants.MESSAGE_TYPES.LobbyMessage:
                    LobbyMessage dataLM = (LobbyMessage)message.contents;
                    HandleLobbyMessage(c, dataLM);
                    break;
                case NetworkingConstants.MESSAGE_TYPES.GameMessage:
                    GameMessage dataGM = (GameMessage)message.contents;
                    // In-battle messages are dropped until BattleInit has created the helper.
                    if(saltGameServerHelper != null)
                    {
                        saltGameServerHelper.HandleGameMessage(c, dataGM);                       
                    }
                 
                    break;
                default:
                    break;
            }
        }
        catch (LobbyException e)
        {
            LobbyMessage m = new LobbyMessage();
            m.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            m.message = e.Message;
            Broadcast(new GeneralNetworkingMessage(m), c);
        }
    }

    /// <summary>
    /// Called anywhere there's a request to add a player that the server should support.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="job"></param>
    /// <param name="gender"></param>
    public void AddUnit(int playerId, JobUtility.JobEnum job, GenderUtility.GenderEnum gender)
    {
        // The lobby decides whether the unit is allowed under the current settings, and lobby
        // state is pushed only when it was added.
        bool added = gameLobbyXML.AddUnitIfAllowed(playerId, job, gender, gameSettings);
        if(added)
        {
            SendFreshLobbyState();
        }
    }

    /// <summary>
    /// Called anywhere there's a request to change a unit that the server should support.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="unitId"></param>
    /// <param name="job"></param>
    /// <param name="gender"></param>
    public void ChangeUnit(int playerId, int unitId, JobUtility.JobEnum job, GenderUtility.GenderEnum gender)
    {
        // Unlike AddUnit, lobby state is pushed whether or not the lobby changed anything.
        gameLobbyXML.ChangeUnit(playerId, unitId, job, gender);
        SendFreshLobbyState();
    }

    /// <summary>
    /// Called anywhere there's a request to remove a player that the server should support.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="unitId"></param>
    public void RemoveUnit(int playerId, int unitId)
    {
        gameLobbyXML.RemoveUnit(playerId, unitId);
        SendFreshLobbyState();
    }

    /// <summary>
    /// Called anywhere there's a request to add a team that the server should support.
    /// </summary>
    /// <param name="team"></param>
    public void AddTeam(TeamUtility.TeamType team)
    {
        // The team is added only while some playable team is still inactive; otherwise the request
        // is dropped without any message.
        if (gameLobbyXML.inactivePlayableTeams.Count > 0)
        {
            gameLobbyXML.AddTeam(team);
            SendFreshLobbyState();
            ChatMessage m = new ChatMessage();
            m.message = team.ToString() + " team added.";
            chatMessages.chatMessageList.Add(m);
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
        }
    }

    /// <summary>
    /// Called anywhere there's a request to remove a team that the server should support.
    /// </summary>
    /// <param name="team"></param>
    public void RemoveTeam(TeamUtility.TeamType team)
    {
        // Called only from ReceiveRemoveTeamRequest, which requires more than two active teams, so
        // at least two stay active.
        gameLobbyXML.RemoveTeam(team);
        SendFreshLobbyState();
        ChatMessage m = new ChatMessage();
        m.message = team.ToString() + " team removed.";
        chatMessages.chatMessageList.Add(m);
        BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
    }

    /// <summary>
    /// Each client gets its own masked copy of the lobby, built from its playerId, so different
    /// players may see different lobby contents.
    /// </summary>
    private void SendFreshLobbyState()
    {
        foreach(TyrantServerClient client in clients)
        {
            LobbyMessage stateMessage = new LobbyMessage();
            stateMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_LOBBY_STATE;
            stateMessage.contents = gameLobbyXML.MaskedGameLobby(client.playerId);
            Broadcast(new GeneralNetworkingMessage(stateMessage), client);
        }
    }

    /// <summary>
    /// Every lobby request is ignored once the countdown has begun or the game has started. After
    /// any request, including unknown ones, the bots get a chance to react.
    /// </summary>
    private void HandleLobbyMessage(TyrantServerClient c, LobbyMessage input)
    {
        if (!isGameStarting && !isGameStarted)
        {
            switch (input.networkingFunction)
            {
                case NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE:
                    ReceiveName(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS:
                    ReceiveUpdateSettingsRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.MOVE_PLAYER:
                    ReceiveMovePlayerRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT:
                    ReceiveAddUnitRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.EDIT_UNIT:
                    ReceiveEditUnitRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_UNIT:
                    ReceiveRemoveUnitRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.ADD_TEAM:
                    ReceiveAddTeamRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_TEAM:
                    ReceiveRemoveTeamRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.LOCK_TEAMS:
                    ReceiveLockTeamsRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.UNLOCK_TEAMS:
                    ReceiveUnlockTeamsRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.READY:
                    ReceiveReadyRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.UNREADY:
                    ReceiveUnreadyRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.START_GAME:
                    ReceiveStartGameRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT:
                case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_BOT:
                case NetworkingConstants.NETWORK_FUNCTIONS.SET_BOT_DIFFICULTY:
                    ReceiveBotRequest(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.UPLOAD_GAME_TYPE:
                    ReceiveGameTypeUpload(c, input);
                    break;
                case NetworkingConstants.NETWORK_FUNCTIONS.REQUEST_GAME_TYPE:
                    ReceiveGameTypeRequest(c, input);
                    break;
                default:
                    break;
            }

            RefreshBots();
        }
    }

    /// <summary>
    /// Check whether the bots need to do anything this tick,
    /// and broadcast any changes they make.
    /// </summary>
    private void RefreshBots()
    {
        List<string> announcements = new List<string>();
        if (lobbyBots != null && lobbyBots.Refresh(gameSettings, announcements))
        {
            SendFreshLobbyState();
            GetComponent<TyrantMatchMakingLobbyClient>().SendNumPlayersToMatchmakingServer(gameLobbyXML.playerMap.Count);
        }

        Announce(announcements);
    }

    /// <summary>
    /// Broadcast a chat message to everyone in the lobby from Moderator.
    /// </summary>
    /// <param name="announcements">What do you want to say?</param>
    private void Announce(List<string> announcements)
    {
        foreach (string announcement in announcements)
        {
            ChatMessage m = new ChatMessage();
            m.message = announcement;
            chatMessages.chatMessageList.Add(m);
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
        }
    }

    /// <summary>
    /// Receive a command to add, remove, or change bots.
    /// </summary>
    /// <param name="c">Client that sent the message, who has to be the host.</param>
    /// <param name="input">LobbyMessage of the type ADD_BOT, REMOVE_BOT, or
    /// SET_BOT_DIFFICULTY</param>
    private void ReceiveBotRequest(TyrantServerClient c, LobbyMessage input)
    {
        if (c != gameCreator || lobbyBots == null)
        {
            return;
        }

        List<string> announcements = new List<string>();
        string feedback = null; // a string is in this variable iff bots weren't updated
        int id, difficulty;
        bool idIsSet = int.TryParse(input.name, out id),
            difficultyIsSet = int.TryParse(input.message, out difficulty);

        switch (input.networkingFunction)
        {
            case NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT:
                // The parsed input.name must be a defined BotDifficulty and input.message a
                // defined TeamType; for ADD_BOT they become the bot's difficulty and team.
                if (idIsSet && difficultyIsSet &&
                    Enum.IsDefined(typeof(BotDifficulty), id) &&
                    Enum.IsDefined(typeof(TeamUtility.TeamType), difficulty))
                {
                    lobbyBots.AddTo((TeamUtility.TeamType)difficulty, (BotDifficulty)id, gameSettings,
                        announcements, out feedback);
                }
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_BOT:
                if (idIsSet)
                {
                    lobbyBots.RemoveBot(id, announcements);
                }
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.SET_BOT_DIFFICULTY:
                if (idIsSet && difficultyIsSet && Enum.IsDefined(typeof(BotDifficulty), difficulty))
                {
                    lobbyBots.SetDifficulty(id, (BotDifficulty)difficulty, announcements);
                }
                break;
        }

        // Announcements mean the bots changed, so lobby state and the player count are refreshed
        // before the announcements are posted.
        if (announcements.Count > 0)
        {
            SendFreshLobbyState();
            GetComponent<TyrantMatchMakingLobbyClient>().SendNumPlayersToMatchmakingServer(gameLobbyXML.playerMap.Count);
            Announce(announcements);
        }

        // Feedback goes only to the sender, as an ERROR lobby message.
        if (feedback != null)
        {
            LobbyMessage lm = new LobbyMessage();
            lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            lm.message = feedback;
            Broadcast(new GeneralNetworkingMessage(lm), c);
        }
    }

    /// <summary>
    /// Receive a command in text chat to add or remove a bot.
    /// </summary>
    /// <param name="c">Client that sent the message.</param>
    /// <param name="command">Text of the chat message.</param>
    private void HandleBotCommand(TyrantServerClient c, string command)
    {
        string problem = null;

        if (c != gameCreator) // they already know (hopefully)
        {
            problem = "Only the host can add or remove bots.";
        }
        else if (isGameStarting || isGameStarted) // too late
        {
            problem = "The game has already started.";
        }
        else
        {
            List<string> announcements = new List<string>();

            // find what team the user is on
            LobbyTeam team = gameLobbyXML.GetLobbyTeamFromPlayerId(c.playerId);

            // delegate handling to LobbyBots
            lobbyBots.Command(command, team == null ? TeamUtility.TeamType.NONE : team.teamType,
                gameSettings, announcements, out problem);

            if (announcements.Count > 0)
            {
                SendFreshLobbyState();
                GetComponent<TyrantMatchMakingLobbyClient>().SendNumPlayersToMatchmakingServer(gameLobbyXML.playerMap.Count);
                Announce(announcements);
            }
        }

        if (problem != null)
        {
            ChatMessage m = new ChatMessage();
            m.message = problem;
            Broadcast(new GeneralNetworkingMessage(new ChatMessages(m)), c);
        }
    }

    /// <summary>
    /// Mark the local base content as the content for this server.
    /// </summary>
    private void StampBaseContent()
    {
        gameSettings.baseContentHash = ContentSource.Base.Hash;
    }
    /// <summary>
    /// Takes a custom-rules package from the host and validates it, then stores it in
    /// GameTypeLibrary. If its hash equals the game's selected rules, the settings reload their
    /// content and every client queued in waitingForGameType receives the package; the queue is
    /// then emptied.
    /// </summary>
    private void ReceiveGameTypeUpload(TyrantServerClient c, LobbyMessage input)
    {
        GameTypePackage package = (input.contents as GameTypePackage);
        if(c != gameCreator || package == null)
        {
            return;
        }

        // validate the custom rules
        List<string> problems = package.Validate();
        if(problems.Count > 0)
        {
            LobbyMessage lm = new LobbyMessage();
            lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            // At most five problems are listed: with 8 problems, GetRange(0, Math.Min(5, 8)) keeps
            // the first 5.
            lm.message = "The custom rules " + package.name + " don't load:\n" + 
                string.Join("\n", problems.GetRange(0, Math.Min(5, problems.Count)).ToArray());
            Broadcast(new GeneralNetworkingMessage(lm), c);
            return;
        }

        string hash = GameTypeLibrary.Add(package, false);
        Debug.Log("custom rules " + package.name + " uploaded (" + hash + ")");

        // if these are the custom rules we've been looking for, load them
        if(hash == gameSettings.gameTypeHash)
        {
            gameSettings.ReloadContent();
            foreach(TyrantServerClient waiting in waitingForGameType)
            {
                SendGameType(waiting, package);
            }
            waitingForGameType.Clear();
        }
    }
    /// <summary>
    /// input.message is the key looked up in the library. A known package is sent at once. An
    /// unknown key equal to the game's own rules hash queues the client, once, until the host
    /// uploads it. Any other unknown key is ignored.
    /// </summary>
    private void ReceiveGameTypeRequest(TyrantServerClient c, LobbyMessage input)
    {
        GameTypePackage package = GameTypeLibrary.Find(input.message);
        if(package != null)
        {
            SendGameType(c, package);
        }
        else if(input.message == gameSettings.gameTypeHash)
        {
            if(!waitingForGameType.Contains(c))
            {
                waitingForGameType.Add(c);
            }
        }
    }
    private void SendGameType(TyrantServerClient c, GameTypePackage package)
    {
        LobbyMessage lm = new LobbyMessage();
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.GAME_TYPE;
        lm.contents = package;
        Broadcast(new GeneralNetworkingMessage(lm), c);
    }

    /// <summary>
    /// Only the host can start, and only while no countdown is running; requests from anyone else
    /// are ignored without a reply. Missing custom content is reported before the lobby's readiness
    /// is checked.
    /// </summary>
    private void ReceiveStartGameRequest(TyrantServerClient c, LobbyMessage input)
    {
        if (c == gameCreator && gameStartTimer <= 0 && gameSettings.ContentMissing)
        {
            LobbyMessage lm = new LobbyMessage();
            lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            lm.message = "The custom rules " + gameSettings.gameTypeName + " haven't reached the server yet.";
            Broadcast(new GeneralNetworkingMessage(lm), c);
        }
        else if (c == gameCreator && gameStartTimer <= 0)
        {
            if (CanStartGame())
            {
                isGameStarting = true;
                // Milliseconds; CountDown subtracts frame time and switches to the started phase
                // when this reaches zero.
                gameStartTimer = 4000;
                GetComponent<TyrantMatchMakingLobbyClient>().SendGameStartedMessageToServer();
            }
            else
            {
                LobbyMessage m = new LobbyMessage();
                m.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                m.message = "Inactive players in lobby or not all players have units.";
                Broadcast(new GeneralNetworkingMessage(m), c);
            }
        }
    }

    /// <summary>
    /// First lobby message from a client. When a game password is set, a wrong password or a lobby
    /// whose playerMap already holds gameSettings.players entries gets an error, and the client is
    /// queued for disconnect. Otherwise the client gets the settings and grid, then is named and
    /// joined to the lobby.
    /// </summary>
    private void ReceiveName(TyrantServerClient c, LobbyMessage input)
    {
        if (!string.IsNullOrEmpty(gameSettings.gamePassword))
        {
            if (input.message != gameSettings.gamePassword)
            {
                LobbyMessage em = new LobbyMessage();
                em.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                em.message = "Wrong password";
                Broadcast(new GeneralNetworkingMessage(em), c);
                disconnectList.Add(c);
                return;
            }
            if(gameLobbyXML.playerMap.Count >= gameSettings.players)
            {
                LobbyMessage em = new LobbyMessage();
                em.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                em.message = "Game is full";
                Broadcast(new GeneralNetworkingMessage(em), c);
                disconnectList.Add(c);
                return;
            }
        }
        LobbyMessage lm = new LobbyMessage();

        // send the game settings to the client, before the lobby state that its lobby view reads
        // them for
        StampBaseContent();
        lm.contents = gameSettings;
        lm.contents2 = hexGridData;
        lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS;
        Broadcast(new GeneralNetworkingMessage(lm), c);

        // Naming must come before joining: AddClientToLobby reads clientName and checks
        // gameCreator, which SetClientName may set.
        SetClientName(c, input);
        AddClientToLobby(c);
    }

    private void ReceiveReadyRequest(TyrantServerClient c, LobbyMessage input)
    {
        // Ready state is kept in the lobby per playerId, and everyone gets the new lobby state and
        // a chat notice.
        gameLobbyXML.SetReadyPlayer(c.playerId, true);
        SendFreshLobbyState();
        ChatMessage m = new ChatMessage();
        m.message = c.clientName + " is READY.";
        chatMessages.chatMessageList.Add(m);
        BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
    }

    private void ReceiveUnreadyRequest(TyrantServerClient c, LobbyMessage input)
    {
        gameLobbyXML.SetReadyPlayer(c.playerId, false);
        SendFreshLobbyState();
        ChatMessage m = new ChatMessage();
        m.message = c.clientName + " is NOT READY.";
        chatMessages.chatMessageList.Add(m);
        BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
    }

    /// <summary>
    /// Accepts new settings and grid from the host only after both pass validation against the
    /// settings constants. The game name and password are carried over from the current settings,
    /// so this request cannot change them. Everyone gets a chat notice, the new settings, then
    /// fresh lobby state, and the matchmaking server and MasterSettings get the new settings too.
    /// </summary>
    private void ReceiveUpdateSettingsRequest(TyrantServerClient c, LobbyMessage input)
    {
        if (c == gameCreator)
        {
            GameSettings tempSettings = ((GameSettings)input.contents);
            HexCellDataList tempGrid = ((HexCellDataList)input.contents2);
            if (tempSettings.ValidateAgainstSettingsConstantsAndRefresh() && tempGrid.ValidateAgainstSettingContants())
            {
                tempSettings.gameName = gameSettings.gameName;
                tempSettings.gamePassword = gameSettings.gamePassword;
                gameSettings = tempSettings;
                hexGridData = tempGrid;
                StampBaseContent();
   
                // send chat messages about the new settings, and update the game settings
                ChatMessage m = new ChatMessage();
                m.message = "Host " + gameCreator.clientName + " has changed the game / map settings.";
                // ValidateAgainstGameSettings returns false when existing units had to be adjusted
                // or deleted to fit the new settings, which the notice then mentions.
                if (!gameLobbyXML.ValidateAgainstGameSettings(tempSettings))
                {
                    m.message += " Some units have been adjusted or deleted.";
                }
                chatMessages.chatMessageList.Add(m);
                BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));

                LobbyMessage gsMessage = new LobbyMessage();
                gsMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS;
                gsMessage.contents = gameSettings;
                gsMessage.contents2 = tempGrid;
                BroadcastToEveryone(new GeneralNetworkingMessage(gsMessage));

                SendFreshLobbyState();

                GetComponent<TyrantMatchMakingLobbyClient>().SendGameSettingsToMatchmakingServer(gameSettings);

                MasterSettings.instance.gameSettings = tempSettings;
            }
            else
            {
                LobbyMessage emsg = new LobbyMessage();
                emsg.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                emsg.message = "Game settings / map validation failed.";
                Broadcast(new GeneralNetworkingMessage(emsg), c);
            }
        }
    }

    private void ReceiveRemoveTeamRequest(TyrantServerClient c, LobbyMessage input)
    {
        // input.message carries the team as an integer. The request is dropped unless more than
        // two teams are active, so removing one still leaves at least two.
        int teamType;

        if (c == gameCreator && int.TryParse(input.message, out teamType))
        {
            if(gameLobbyXML.activePlayableTeams.Count > 2)
            {
                RemoveTeam((TeamUtility.TeamType)teamType);
            }
        }
    }

    private void ReceiveAddTeamRequest(TyrantServerClient c, LobbyMessage input)
    {
        int teamType;
        // The team number from input.message is cast without checking that it is a defined
        // TeamType; AddTeam then requires an inactive playable team.
        if (c == gameCreator && int.TryParse(input.message, out teamType))
        {
            AddTeam((TeamUtility.TeamType)teamType);
        }
    }

    /// <summary>
    /// input.name is the unit id; the unit is looked up under the sender's own playerId.
    /// </summary>
    private void ReceiveRemoveUnitRequest(TyrantServerClient c, LobbyMessage input)
    {
        int unitId;
        if (int.TryParse(input.name, out unitId))
        {
            RemoveUnit(c.playerId, unitId);
        }
    }

    /// <summary>
    /// input.name holds the unit id, and input.message holds job and gender separated by
    /// whitespace; for example "2 1" gives job 2 and gender 1. Extra tokens are ignored, and fewer
    /// than two, or ones that are not numbers, drop the request. The casts to the enums are not
    /// range-checked here.
    /// </summary>
    private void ReceiveEditUnitRequest(TyrantServerClient c, LobbyMessage input)
    {
        string[] jobGender = input.message.Split();
        int job, gender, unit;
        if (int.TryParse(input.name, out unit) && jobGender.Length > 1 &&
            int.TryParse(jobGender[0], out job) &&
            int.TryParse(jobGender[1], out gender))
        {
            JobUtility.JobEnum jobEnum = (JobUtility.JobEnum)job;
            GenderUtility.GenderEnum genderEnum = (GenderUtility.GenderEnum)gender;
            ChangeUnit(c.playerId, unit, jobEnum, genderEnum);
        }
    }
    
    /// <summary>
    /// Same "job gender" format as editing, for example "0 1"; the unit is added for the sender's
    /// own playerId.
    /// </summary>
    private void ReceiveAddUnitRequest(TyrantServerClient c, LobbyMessage input)
    {
        string[] jobGender = input.message.Split();
        int job, gender;
        if (jobGender.Length > 1 &&
            int.TryParse(jobGender[0], out job) &&
            int.TryParse(jobGender[1], out gender))
        {
            JobUtility.JobEnum jobEnum = (JobUtility.JobEnum)job;
            GenderUtility.GenderEnum genderEnum = (GenderUtility.GenderEnum)gender;
            AddUnit(c.playerId, jobEnum, genderEnum);
        }
    }

    /// <summary>
    /// Host-only; sets the lock on every team in the lobby and announces it in chat.
    /// </summary>
    private void ReceiveLockTeamsRequest(TyrantServerClient c, LobbyMessage input)
    {
        if (c == gameCreator)
        {
            gameLobbyXML.SetTeamLocks(true);
            SendFreshLobbyState();
            ChatMessage m = new ChatMessage();
            m.message = "Host " + gameCreator.clientName + " has locked games. Players cannot switch teams until teams are unlocked.";
            chatMessages.chatMessageList.Add(m);
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
        }
    }

    /// <summary>
    /// Host-only; clears the team locks set by ReceiveLockTeamsRequest and announces it in chat.
    /// </summary>
    private void ReceiveUnlockTeamsRequest(TyrantServerClient c, LobbyMessage input)
    {
        if (c == gameCreator)
        {
            gameLobbyXML.SetTeamLocks(false);
            SendFreshLobbyState();
            ChatMessage m = new ChatMessage();
            m.message = "Host " + gameCreator.clientName + " has unlocked games. Players can now switch teams freely.";
            chatMessages.chatMessageList.Add(m);
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
        }
    }

    /// <summary>
    /// input.name is the player to move and input.message a defined TeamType. The host can
    /// force-move any player; others can only move themselves, and GameLobbyXML.MovePlayer may
    /// refuse. The chat notice names the sender, which is the moved player except when the host
    /// moves someone else.
    /// </summary>
    private void ReceiveMovePlayerRequest(TyrantServerClient c, LobbyMessage input)
    {
        int movingPlayer, teamType;
        bool changeWasAccepted = false;

        if (int.TryParse(input.name, out movingPlayer) &&
            int.TryParse(input.message, out teamType) &&
            Enum.IsDefined(typeof(TeamUtility.TeamType), teamType))
        {
            TeamUtility.TeamType team = (TeamUtility.TeamType)teamType;
            if (c == gameCreator)
            {
                changeWasAccepted = true;
                gameLobbyXML.ForceMovePlayer(movingPlayer, team);
            }
            else if (movingPlayer == c.playerId)
            {
                changeWasAccepted = gameLobbyXML.MovePlayer(movingPlayer, team);
            }
            if (changeWasAccepted)
            {
                SendFreshLobbyState();
                ChatMessage m = new ChatMessage();
                m.message = c.clientName + " switched to " + team + " team.";
                chatMessages.chatMessageList.Add(m);
                BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
            }
        }
    }
  
    /// <summary>
    /// Joins a named client to the lobby: the client learns its playerId, the host gets flagged,
    /// everyone gets fresh lobby state, and the newcomer receives the chat history. The history is
    /// sent before the "has connected" notice is added, so the newcomer gets that notice only once,
    /// through the broadcast.
    /// </summary>
    private void AddClientToLobby(TyrantServerClient c)
    {
        int playerId = gameLobbyXML.AddPlayerToLobby(c);
        LobbyMessage m = new LobbyMessage();
        m.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_PLAYER_ID;
        m.message = playerId.ToString();
        c.playerId = playerId;
        Broadcast(new GeneralNetworkingMessage(m), c);
        if (c == gameCreator)
        {
            gameLobbyXML.playerMap[playerId].isHost = true;
        }
        SendFreshLobbyState();

        // send all the chat messages
        Broadcast(new GeneralNetworkingMessage(chatMessages), c);

        ChatMessage connectedMessage = new ChatMessage();
        connectedMessage.message = c.clientName + " has connected";
        chatMessages.chatMessageList.Add(connectedMessage);
        BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(connectedMessage)));
        GetComponent<TyrantMatchMakingLobbyClient>().SendNumPlayersToMatchmakingServer(gameLobbyXML.playerMap.Count);
    }

    /// <summary>
    /// Copies secret and hostId from the matchmaking component on every call. A name already set to
    /// something other than the default is kept. The first client whose secret equals hostId
    /// becomes gameCreator, and later matches cannot replace it.
    /// </summary>
    private void SetClientName(TyrantServerClient c, LobbyMessage input)
    {
        TyrantMatchMakingLobbyClient tmlc = GetComponent<TyrantMatchMakingLobbyClient>();
        if(c == null)
        {
            Debug.Log("c is null");
        }
        if (tmlc == null)
        {
            Debug.Log("tmlc is null");
        }
        if (input == null)
        {
            Debug.Log("input is null");
        }
        secret = GetComponent<TyrantMatchMakingLobbyClient>().secret;
        hostId = GetComponent<TyrantMatchMakingLobbyClient>().hostId;

        if (c.clientName == null || c.clientName.Equals(NetworkingConstants.DEFAULT_CLIENT_NAME))
        {
            c.clientName = input.name;
        }

        if (gameCreator == null && input.secret.Equals(hostId))
        {
            gameCreator = c;
        }
    }

    /// <summary>
    /// Recognized bot commands go to HandleBotCommand and are neither relayed nor stored. Other
    /// text is sent to everyone under the sender's name and added to the history.
    /// </summary>
    private void HandleChatMessage(TyrantServerClient tsc, ChatMessage input)
    {
        if (lobbyBots != null && LobbyBots.IsCommand(input.message))
        {
            HandleBotCommand(tsc, input.message);
        }
        else
        {
            ChatMessage relayedMessage = new ChatMessage();
            relayedMessage.name = tsc.clientName;
            relayedMessage.message = input.message;
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(relayedMessage)));
            chatMessages.chatMessageList.Add(relayedMessage);
        }
    }

    /// <summary>
    /// When the host leaves, the matchmaking socket is closed, and because gameCreator is then no
    /// longer among the clients, CheckTimeout starts counting timeoutEmpty down. The lobby drops
    /// the player, and the matchmaking server gets the new count.
    /// </summary>
    protected override void OnClientDisconnect(TyrantServerClient c)
    {
        base.OnClientDisconnect(c);
        ChatMessage m = new ChatMessage();
        m.message = c.clientName + " has disconnected";
        if (c == gameCreator)
        {
            m.message = "\nHost " + gameCreator.clientName + " has disconnected. Destroying lobby in " + serverSettings.lobbyServer.timeoutEmpty + " seconds";
            GetComponent<TyrantMatchMakingLobbyClient>().CloseSocket();
        }
        gameLobbyXML.RemovePlayerFromLobby(c);
        GetComponent<TyrantMatchMakingLobbyClient>().SendNumPlayersToMatchmakingServer(gameLobbyXML.playerMap.Count);
        BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
        chatMessages.chatMessageList.Add(m);
        SendFreshLobbyState();
    }

    /// <summary>
    /// Called every tick while starting. For example, with the timer at 4000 and 20 ms frames, the
    /// first tick leaves 3980 and announces 3 seconds; 2 and 1 follow as whole seconds change.
    /// Values under 1000 give second 0, which is never announced.
    /// </summary>
    void CountDown()
    {
        gameStartTimer -= Time.deltaTime * 1000;

        int newSec = (int)(gameStartTimer / 1000);
        if (newSec != currentGameStartSecond && newSec > 0)
        {
            currentGameStartSecond = newSec;
            ChatMessage m = new ChatMessage();
            m.message = "Game starts in " + newSec + " seconds...";
            BroadcastToEveryone(new GeneralNetworkingMessage(new ChatMessages(m)));
            chatMessages.chatMessageList.Add(m);
        }
        

        if (gameStartTimer <= 0)
        {
            isGameStarting = false;
            isGameStarted = true;
            // Clamped so a later start request passes the gameStartTimer <= 0 check.
            gameStartTimer = 0f;
        }
    }

    /// <summary>
    /// Runs once, on the tick the countdown ends. It builds the battle from the lobby and settings,
    /// creates logs and the simulation, wraps them in SaltGameServerHelper, adds bots, starts the
    /// battle and sends every client the initial state. Setting isGameInitialized last stops
    /// FixedUpdate from calling it again.
    /// </summary>
    void BattleInit()
    {
        gameSettings.Refreshmaps();

        BattleSerializable battleData = gameLobbyXML.BuildBattle(gameSettings);

        MasterSettings ms = MasterSettings.instance;
        BattleLogs logs = BattleLogs.Create(DirectoryConstants.GAMES_LOG_PATH, gameSettings.gameName,
            ms.userSettings.debugLogEnabled, ms.userSettings.eventLogEnabled,
            ms.userSettings.networkingLogEnabled, false);

        // keep the network log that just got created with the network server,
        // that's where the network messages are going to come into
        networkingLog = logs.networkingLog;

        BattleSimulation sim = new BattleSimulation(battleData, gameSettings,
            BattleMap.FromCellData(hexGridData), ms.GetSimulationSettings(), logs);

        saltGameServerHelper = new SaltGameServerHelper(this, sim);

        if (lobbyBots != null)
        {
            // Only bots whose team is currently active join the battle. Each bot's random seed is
            // TickCount plus its playerId, so bots created on the same tick still get different
            // seeds.
            foreach (LobbyPlayer bot in lobbyBots.Bots)
            {
                // check if the team is active
                LobbyTeam bt = gameLobbyXML.GetLobbyTeamFromPlayerId(bot.playerId);
                if (bt != null && gameLobbyXML.activePlayableTeams.Contains(bt))
                {
                    saltGameServerHelper.AddBot(bot.playerId, bot.playerName,
                        new BattleBot(bot.playerId, Environment.TickCount + bot.playerId, 
                        bot.botDifficulty));
                }
            }
        }

        sim.StartBattle();
        SendFreshGameState();
        isGameInitialized = true;
    }

    /// <summary>
    /// Every client gets the same unmasked battle data and grid in one broadcast.
    /// </summary>
    private void SendFreshGameState()
    {
        GameMessage gsd = new GameMessage();
        gsd.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_FRESH_GAME_STATE;
        gsd.contents = saltGameServerHelper.sim.battleData;
        gsd.contents2 = hexGridData;
        BroadcastToEveryone(new GeneralNetworkingMessage(gsd));
    }

    /// <summary>
    /// With no helper no battle was built, so there is nothing to log. Otherwise the settings, grid
    /// and every game message the helper received are shipped to the configured log upload address.
    /// </summary>
    void OnApplicationQuit()
    {
        if(saltGameServerHelper == null)
        {
            // This client was just an observer
            return;
        }

        saltGameServerHelper.sim.LogDebug("being destroyed...");
        Debug.Log("being destroyed");

        GameLogShipper.Ship(gameSettings, "server", hexGridData,
            saltGameServerHelper.receivedMessages, MasterSettings.instance.clientSettings.GetLogUploadUrl());
    }

    /// <summary>
    /// Close the window when timeouts expire.
    /// Called every FixedUpdate before anything else.
    /// </summary>
    private void CheckTimeout()
    {
        // Both timeouts are in seconds, matching Time.deltaTime.
        timeoutReset -= Time.deltaTime;

        // While the host is connected, the empty timeout stays at its configured value; it counts
        // down only while the host is absent.
        if( clients.Count > 0 && clients.Contains(gameCreator) )
        {
            timeoutEmpty = serverSettings.lobbyServer.timeoutEmpty;
        }
        else
        {
            timeoutEmpty -= Time.deltaTime;
        }

        // Either timeout reaching zero quits the whole server process.
        if (timeoutReset <= 0 || timeoutEmpty <= 0)
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Keeps only the newest initialMessageCount chat messages by dropping the oldest. For example,
    /// a cap of 50 and 53 stored messages removes the first 3. The trim runs only when a message
    /// arrives, so the history can exceed the cap between messages.
    /// </summary>
    private void HandleCachedChatMessages()
    {
        if (chatMessages.chatMessageList.Count > initialMessageCount)
        {
            int numOver = chatMessages.chatMessageList.Count - initialMessageCount;
            chatMessages.chatMessageList.RemoveRange(0, numOver);
        }
    }
}
