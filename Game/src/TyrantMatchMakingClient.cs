/*
 * Runs the matchmaking side of the main lobby screen. On connect it sends the player name. While
 * polling is enabled it asks for the open games every few seconds and keeps one display object per
 * game, keyed by port. To create or join a game it sends the request and shows a waiting canvas.
 * When connection info comes back, it passes the port and secret to the TyrantGameAndLobbyClient
 * on "Clients". SetPortAndIP finds the UI objects and creates the games dictionary, so it must run
 * before any incoming data or refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Net.Sockets;
using System.Xml.Serialization;

using UnityEngine.UI;
using System.Linq;
using System.Security.Cryptography;

public class TyrantMatchMakingClient : TyrantClient<LobbyMessage, LobbyMessage>
{
    private static TyrantMatchMakingClient _instance;
    public GameSettings gameSettings = null;
    public HexCellDataList gridData = null;
    public CustomSettingsManager csm;

    public InputField joinGameName = null;
    public InputField joinGamePassword = null;


    private GameObject lobbyGameDisplayPrefab;
    private GameObject lobbyGameDisplayContainer;
    /// <summary>
    /// Maps port to game. After a refresh it holds exactly the games that have display objects.
    /// </summary>
    public Dictionary<int,LobbyGame> lobbyGamesDict = null;
    /// <summary>
    /// Each object's name is its game's port as text; RefreshJoinGameUI matches objects to games by
    /// parsing that name.
    /// </summary>
    public List<GameObject> lobbyGameObjs;

    public bool pollServerForNewGames = false;
    /// <summary>
    /// Counts down in seconds. Starting at 0 makes the first poll fire on the first fixed step
    /// after polling is enabled.
    /// </summary>
    public float currentTimer = 0;
    public int selectedPort = 0;
    public LobbyGameDisplay selectedLobbyGame = null;

    public const int refreshTime = 5;
    
    /// <summary>
    /// Assigns itself as the shared instance, so the most recently constructed client is the one
    /// the accessor returns.
    /// </summary>
    private TyrantMatchMakingClient()
    {
        _instance = this;
    }

    public static TyrantMatchMakingClient instance
    {
        // Constructs a client lazily only when none has been assigned yet.
        get
        {
            if(_instance == null)
            {
                _instance = new TyrantMatchMakingClient();
            }

            return _instance;
        }
        set
        {
            _instance = value;
        }
    }
    public override void SetPortAndIP()
    {
        port = masterSettings.clientSettings.matchMakingClient.port;
        ip = masterSettings.clientSettings.matchMakingClient.ip;
        csm = GameObject.Find("main canvas/main panel/right panel/game lobby panel/CreateGameCanvas").GetComponent<CustomSettingsManager>();

        lobbyGameDisplayContainer = GameObject.Find("main canvas/main panel/right panel/game lobby panel/JoinCustomGameCanvas/JoinCustomGamePanel/GamesPanel/Game List/Scroll View/Viewport/Content");

        lobbyGameDisplayPrefab = Resources.Load("Prefab/CustomGameView") as GameObject;
        joinGameName = GameObject.Find("main canvas/main panel/right panel/game lobby panel/JoinCustomGameCanvas/JoinCustomGamePanel/GameNameInputField").GetComponent<InputField>();
        joinGamePassword = GameObject.Find("main canvas/main panel/right panel/game lobby panel/JoinCustomGameCanvas/JoinCustomGamePanel/GamePasswordInputField").GetComponent<InputField>() ;
               
        lobbyGamesDict = new Dictionary<int, LobbyGame>();
    }

    public override void OnIncomingData(LobbyMessage input)
    {
        // Runs for every incoming message, including function codes the switch ignores.
        MainLobbyManager.HideWaitingCanvas();

        switch (input.networkingFunction)
        {
            case (NetworkingConstants.NETWORK_FUNCTIONS.SEND_CONNECTION_INFO):
                ReceiveLobbyConnectionInfo(input);
                break;
            case (NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES):
                ReceiveLobbyGames(input);
                break;
            case (NetworkingConstants.NETWORK_FUNCTIONS.ERROR):
                MainLobbyManager.ShowErrorCanvas(input.message);
                break;

        }
    }

    private void ReceiveLobbyGames(LobbyMessage input)
    {
        var data = (LobbyGamesContainer)input.contents;

        var list = data.lobbyGameList;

         
        // Replaces the dictionary, so games the server no longer lists are absent; a duplicate
        // port in the list makes Add throw.
        lobbyGamesDict = new Dictionary<int, LobbyGame>();

        foreach(var lobby in list)
        {
            lobbyGamesDict.Add(lobby.port, lobby);
        }


        RefreshJoinGameUI();
    }

    /// <summary>
    /// Reconciles the shown objects with the dictionary. For example, if 7001 and 7002 are shown
    /// and the server sends 7002 and 7003, then 7001 is destroyed, 7002 is refreshed and 7003 is
    /// instantiated, leaving the dictionary with 7002 and 7003.
    /// </summary>
    private void RefreshJoinGameUI()
    {
        Dictionary<int, LobbyGame> newGamesDict = new Dictionary<int, LobbyGame>(); 

        // Walks backwards so RemoveAt(i) does not shift an unvisited object into the current
        // index.
        for (int i = lobbyGameObjs.Count - 1; i >=0; i--)
        {
            var lobbyGameObj = lobbyGameObjs[i];

            // Objects whose names are not numbers are neither updated nor destroyed.
            if (int.TryParse(lobbyGameObj.name, out int portCheck))
            {
                //the lobby still exists, update it and remove it from our list to instantiate
                if (lobbyGamesDict.ContainsKey(portCheck))
                {
                    var lobbyGameDisplay = lobbyGameObj.GetComponent<LobbyGameDisplay>();
                    lobbyGameDisplay.lobbyGame = lobbyGamesDict[portCheck];
                    lobbyGameDisplay.Refresh();
                    newGamesDict.Add(portCheck, lobbyGameDisplay.lobbyGame);

                    // Removing matched ports leaves only the games that still need new objects for
                    // the loop below.
                    lobbyGamesDict.Remove(portCheck);

                }
                
                //the lobby has been deleted, delete our object
                else
                {
                    // Clears the selection before destroying the object, so selectedLobbyGame
                    // never points at a destroyed display.
                    bool isSelectedObj = (lobbyGameObj.GetComponent<LobbyGameDisplay>() == selectedLobbyGame);

                    if (isSelectedObj)
                    {
                        selectedLobbyGame.SetSelected(false);
                        selectedLobbyGame = null;
                    }


                    GameObject.DestroyImmediate(lobbyGameObj);
                    lobbyGameObjs.RemoveAt(i);
                }
            }
        }
        #region create remaining objects
        foreach(var keyValuePair in lobbyGamesDict)
        {
            var lobby = keyValuePair.Value;


            GameObject display = GameObject.Instantiate(lobbyGameDisplayPrefab, lobbyGameDisplayContainer.transform);
            // Naming the object by port lets the next refresh find it.
            display.name = lobby.port.ToString();
            display.GetComponent<LobbyGameDisplay>().lobbyGame = lobby;
            lobbyGameObjs.Add(display);
            newGamesDict.Add(keyValuePair.Key, keyValuePair.Value);
        }
        #endregion


        lobbyGamesDict = newGamesDict;
    }

    public void RequestGame()
    {
        gameSettings = csm.getFreshGameSettings();
        gridData = csm.mapData;

        // An empty name stops here, before the password is stored or anything is sent.
        if (string.IsNullOrEmpty(gameSettings.gameName))
        {
            MainLobbyManager.ShowErrorCanvas("Please enter a game name");
            return;
        }

        // The password is stored on the game client before the request, so it is already set when
        // connection info arrives and that client connects.
        GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>().lobbyPassword = gameSettings.gamePassword;

        SendGameSettings();

        MainLobbyManager.ShowWaitingCanvas();
    }

    private void ReceiveLobbyConnectionInfo(LobbyMessage lm)
    {
        // The server's reply carries the lobby port as text in the name field; Convert.ToInt32
        // throws if it is not numeric.
        int lobbyPort = Convert.ToInt32(lm.name);

        TyrantGameAndLobbyClient gameClient = GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>();

        Debug.Log("matchmaking client attempting to spin up lobby client on port " + lobbyPort.ToString());

        // Port and secret must be set before ConnectToServer, which uses them.
        gameClient.port = lobbyPort;
        gameClient.secret = lm.secret;
        gameClient.ConnectToServer();
    }

    private void SendGameSettings()
    {
        LobbyMessage message = new LobbyMessage();
        message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_CODE;
        message.contents = gameSettings;
        // The settings and the map data travel together in one message.
        message.contents2 = gridData;
        Send(message);
    }

    public void RequestLobbyGames()
    {
        LobbyMessage message = new LobbyMessage();
        // Uses the same function code the server's reply carries, so the answer is routed to
        // ReceiveLobbyGames.
        message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES;
        Send(message);
    }

    protected override void OnConnect()
    {
        base.OnConnect();

        if (!masterSettings.userSettings.isInitialized)
        {
            // Thrown after base.OnConnect has run, so the connection is left open but no name is
            // sent.
            throw new Exception("user has not entered his name yet");
        }


        LobbyMessage message = new LobbyMessage();
        message.message = masterSettings.userSettings.playerName;
        message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE;


        Send(message);
    }

    public void ClickJoinGameButton()
    {

        GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>().lobbyPassword = joinGamePassword.text;

        LobbyMessage message = new LobbyMessage();
        message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.JOIN_GAME;
        // The typed password is both kept on the game client and sent as the secret; the name
        // field identifies the game to join.
        message.secret = joinGamePassword.text;
        message.message = joinGameName.text;
        Send(message);
        MainLobbyManager.ShowWaitingCanvas();

    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // Polls only while the socket is ready and polling is enabled. Inside FixedUpdate,
        // Time.deltaTime is the fixed step, so resetting the timer to 5 sends a request about
        // every 5 seconds.
        if (socketReady && pollServerForNewGames)
        {
            currentTimer -= Time.deltaTime;

            if (currentTimer <= 0)
            {
                currentTimer = refreshTime;

                RequestLobbyGames();
            }
        }
    }

}
