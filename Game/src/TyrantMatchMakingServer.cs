/*
 * Match-making server that gives each hosted game its own local port and launches a separate lobby
 * server process on it. A player's SEND_GAME_CODE request is validated, takes the port at the head
 * of availablePortList and starts the process. The process connects back, proves itself with its
 * port and secret, and receives the game settings; its settings confirmation then sends connection
 * info, with the host id, to the creating player. Later lobby messages keep the player count,
 * settings and started flag current, players list and join games by name, and a lobby's disconnect
 * releases its port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Net.Sockets;
using UnityEngine.Events;
using GameCommons;

public class TyrantMatchMakingServer : TyrantServer<LobbyMessage,LobbyMessage>
{
    /// <summary>
    /// Free ports, handed out from the front; a failed launch puts its port back at the front and a
    /// lobby disconnect appends its port at the end.
    /// </summary>
    List<int> availablePortList;
    /// <summary>
    /// Games by their port, from the moment a launch is attempted until their lobby server
    /// disconnects; entries stay here after the game starts and are only hidden from the game list.
    /// </summary>
    Dictionary<int, LobbyGame> usedPorts;


    protected override void SetPort()
    {
        // SetPort runs from the base Start before the listener is created, so these collections
        // exist before any message can arrive.
        this.port = serverSettings.matchMakingServer.port;
        this.availablePortList = MakeAvailablePortList();
        this.usedPorts = new Dictionary<int, LobbyGame>();
    }

    /// <summary>
    /// Runs on the main thread from the base FixedUpdate, once per decoded message. The functions
    /// grouped at the end are accepted and ignored, as is any value not listed.
    /// </summary>
    protected override void OnIncomingMessage(TyrantServerClient c, LobbyMessage input)
    {
        switch (input.networkingFunction)
        {
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_CODE:
                ReceiveNewGameRequestFromPlayer(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED:
                ReceiveLobbyCreatedConfirmationFromLobby(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.RECEIVE_GAME_SETTINGS:
                ReceiveSettingsConfirmationFromLobby(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_PLAYER_COUNT:
                ReceivePlayerCountFromLobby(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS:
                ReceiveNewSettingsFromLobby(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES:
                ReceiveGameListRequest(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE:
                // A player's display name; lobby clients instead get their port as their name,
                // which OnClientDisconnect depends on.
                c.clientName =   input.message;
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.JOIN_GAME:
                ReceiveJoinGameRequest(c, input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.START_GAME:
                this.ReceiveGameStartedFromLobby(c,input);
                break;
            case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_PLAYER_ID:
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS:
            case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_LOBBY_STATE:
            case NetworkingConstants.NETWORK_FUNCTIONS.SEND_PASSWORD:
                break;
        }
    }

    private void ReceiveJoinGameRequest(TyrantServerClient c, LobbyMessage input)
    {
        // input.message holds the game name; names are compared exactly, case included, and a game
        // that has already started can still be found here.
        LobbyGame lg = FindLobbyGameByGameName(input.message, this.usedPorts);
        if (lg == null)
        {
            LobbyMessage tm = new LobbyMessage();
            tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            tm.message = "Game does not exist anymore.";
            Broadcast(tm, c);
            return;
        }

        // An empty or null game password means no check; otherwise input.secret must equal it
        // exactly.
        if (!string.IsNullOrEmpty(lg.gs.gamePassword))
        {
            if (!input.secret.Equals(lg.gs.gamePassword))
            {
                LobbyMessage tm = new LobbyMessage();
                tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                tm.message = "Wrong password.";
                Broadcast(tm, c);
                return;
            }
        }

        // The joiner gets the game settings, the grid and the lobby port, carried in name; unlike
        // the creator's reply, no host id is set.
        LobbyMessage info = new LobbyMessage();
        info.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_CONNECTION_INFO;
        info.contents = lg.gs;
        info.contents2 = lg.gridData;
        info.name = lg.port.ToString() ?? "";
        Broadcast(info, c);
    }

    private void ReceiveGameListRequest(TyrantServerClient c, LobbyMessage input)
    {
        // Only games that have not started are listed.
        var lobbyGameValues = this.usedPorts.Values.ToList();
        LobbyGamesContainer lgcc = new LobbyGamesContainer();
        List<LobbyGame> lgcList = new List<LobbyGame>();
        foreach (LobbyGame lg in lobbyGameValues)
        {
            if (!lg.hasStarted)
            {
                // Each listed game is rebuilt from the stored game's serialized bytes, and the
                // grid data is dropped and any password replaced by the marker "true" on that
                // rebuilt object, so the list shows clients that a password exists without
                // carrying it.
                LobbyGame listedGame = new LobbyGame();
                listedGame = (LobbyGame)listedGame.LoadFromByteArray(lg.ToByteArray());
                listedGame.gridData = null;
                if (!string.IsNullOrEmpty(listedGame.gs.gamePassword))
                {
                    listedGame.gs.gamePassword = "true";
                }
                lgcList.Add(listedGame);
            }
           
        }
        lgcc.lobbyGameList = lgcList;
        LobbyMessage tm = new LobbyMessage();
        tm.contents = lgcc;
        tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES;
        Broadcast(tm, c);
    }


    private void ReceiveNewSettingsFromLobby(TyrantServerClient c, LobbyMessage data)
    {
        // Lobby messages carry the lobby's port in name and the game secret in secret; a
        // non-numeric name throws FormatException, a port not in usedPorts throws
        // KeyNotFoundException, and a wrong secret is ignored silently.
        int key = Convert.ToInt32(data.name);
        LobbyGame lgv = this.usedPorts[key];
        if (!(data.secret.Equals(lgv.secret)))
        {
            return;
        }
        // The lobby's settings and grid replace the stored ones, which later join replies and the
        // game list use.
        lgv.gs = (GameSettings)data.contents;
        lgv.gridData = (HexCellDataList)data.contents2;

    }

    /// <summary>
    /// Ports after the server's own: with port 7000 and gameLimit 3 the list is 7001, 7002, 7003. A
    /// gameLimit of zero or less gives an empty list, so every valid new game request then fails
    /// for lack of a port.
    /// </summary>
    List<int> MakeAvailablePortList()
    {
        List<int> answerList = new List<int>();
        int wellKnownPortStart = port;
        int wellKnownPortEnd  = serverSettings.matchMakingServer.gameLimit + port;

        for (int i = wellKnownPortStart + 1; i <= wellKnownPortEnd; i++)
        {
            answerList.Add(i);
        }

        return answerList;
    }

    private void ReceivePlayerCountFromLobby(TyrantServerClient c, LobbyMessage data)
    {
       int key = Convert.ToInt32(data.name);
       LobbyGame lgv = this.usedPorts[key];
       if (!(data.secret.Equals(lgv.secret)))
       {
           return;
       }
       // The count arrives as text in message; it only updates the stored game, which the game
       // list reports.
       lgv.numPlayers  = Convert.ToInt32(data.message);
    }

    private void ReceiveGameStartedFromLobby(TyrantServerClient c, LobbyMessage data)
   {
       int key = Convert.ToInt32(data.name);
       LobbyGame lgv = this.usedPorts[key];
       if (!(data.secret.Equals(lgv.secret)))
       {
           return;
       }
       // A started game drops out of the game list but keeps its port until its lobby disconnects.
       lgv.hasStarted = true;
    }

    private void ReceiveSettingsConfirmationFromLobby(TyrantServerClient c, LobbyMessage data)
    {
        int key = Convert.ToInt32(data.name);
        LobbyGame lgv = this.usedPorts[key];
        if (!(data.secret.Equals(lgv.secret)))
        {
            return;
        }
        // Second half of the lobby handshake: the lobby has acknowledged its settings, so the
        // creating player now gets connection info, and only this reply carries the host id, in
        // the secret field.
        LobbyMessage tm = new LobbyMessage();
        
        tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_CONNECTION_INFO;
        tm.contents = lgv.gs;
        tm.contents2 = lgv.gridData;
        tm.name  = lgv.port.ToString() ?? "";
        tm.secret =  lgv.hostId ?? "";


        lgv.pending = false;
        // Sent to the player who requested the game, not to the lobby client c.
        Broadcast(tm,lgv.gameCreator);
    }

   

    private void SendGameSettingsToLobby(TyrantServerClient c, LobbyMessage data)
    {
        int key = Convert.ToInt32(data.name);
        LobbyGame lgv = this.usedPorts[key];
        if (!(data.secret.Equals(lgv.secret)))
        {
            return;
        }
        LobbyMessage tm = new LobbyMessage();
        
        // The lobby gets its settings, grid, port and secret in one message, as the reply to its
        // LOBBY_CREATED.
        tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS;
        tm.contents = lgv.gs;
        tm.contents2 = lgv.gridData;
        tm.name  = lgv.port.ToString() ?? "";
        tm.secret =  lgv.secret ?? "";
        

        Broadcast(tm,c);
    }

    private void ReceiveLobbyCreatedConfirmationFromLobby(TyrantServerClient c, LobbyMessage data)
    {
       int key = Convert.ToInt32(data.name);
       LobbyGame lgv = this.usedPorts[key];
       if (!(data.secret.Equals(lgv.secret)))
       {
           return;
       }
       // The port becomes the client's name and isLobby marks it, which is how OnClientDisconnect
       // later knows which port to free.
       c.clientName = key.ToString() ?? "";
       c.isLobby = true;
       lgv.lobbyServer =  c;
       lgv.pending = false;
       this.SendGameSettingsToLobby(c, data);
        

    }
     private void SendLobbyToGameCreator(LobbyGame lobbyGame)
    {
        TyrantServerClient tsc = lobbyGame.gameCreator;
        LobbyMessage tm = new LobbyMessage();
        tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED;
        tm.name = lobbyGame.port.ToString() ?? "";
        
        Broadcast(tm,tsc);
    }
    private void ReceiveNewGameRequestFromPlayer(TyrantServerClient c, LobbyMessage data)
    {
        // contents must hold GameSettings and contents2 a HexCellDataList, or the casts throw.
        GameSettings gs = (GameSettings)data.contents;
        HexCellDataList hcdl = (HexCellDataList)data.contents2;
        // Names are checked against every game in usedPorts, started ones included, so a name
        // stays taken until its lobby disconnects.
        if (GameNameExists(gs.gameName, this.usedPorts))
        {
            LobbyMessage tm = new LobbyMessage();
            tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            tm.message = "Game name already exists.";
            Broadcast(tm,c);
            return;
        }

        // Settings are checked first, then the grid, then an empty name is rejected; any failure
        // gives the validation error, and a game is only launched when all three pass.
        if (gs.ValidateAgainstSettingsConstantsAndRefresh() && hcdl.ValidateAgainstSettingContants() && !string.IsNullOrEmpty(gs.gameName))
        {
            // On success nothing is sent yet; the player hears back once the lobby has confirmed
            // its settings.
            if (!this.SpinOffLobbyServer(c, gs, hcdl))
            {
                LobbyMessage tm = new LobbyMessage();
                tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
                tm.message = "Problem creating game. No game server available, try again later.";
                Broadcast(tm,c);
                return;
            }

        }
        else
        {
            LobbyMessage tm = new LobbyMessage();
            tm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
            tm.message = "Problem creating game. Server validation problem.";
            Broadcast(tm,c);
        }

    }
    private static bool GameNameExists(string gameName, Dictionary<int, LobbyGame> lobbyGamesDict)
    {
        // Equals is ordinal and case-sensitive, so "Arena" and "arena" count as different game
        // names.
        return (lobbyGamesDict.Where(x => x.Value.gs.gameName.Equals(gameName)).ToDictionary(x => x.Key,
                    x => x.Value)).Count > 0;
    }
    private static LobbyGame FindLobbyGameByGameName(string gameName, Dictionary<int, LobbyGame> lobbyGamesDict)
    {
        // Returns the first match in dictionary order, or null when no stored game has that exact
        // name.
        List<LobbyGame> found = (lobbyGamesDict.Where(x => x.Value.gs.gameName.Equals(gameName)).ToDictionary(x => x.Key,
            x => x.Value).Values).ToList();
        if (found.Count > 0)
        {
            return found[0];
        }

        return null;
    }
    private bool SpinOffLobbyServer(TyrantServerClient c, GameSettings gs, HexCellDataList hcdl)
    {

        // The lobby executable is looked up relative to the folder above Application.dataPath; the
        // Windows name is the default and the Linux name replaces it only on Linux, so other
        // platforms also get the Windows name.
        string execName = Application.dataPath + "/../" + this.serverSettings.lobbyServer.windowsExec;

        if(System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux)){
            Debug.Log("linux detected..");                        
            execName = Application.dataPath + "/../" + this.serverSettings.lobbyServer.linuxExec;          
        }else{
            Debug.Log("linux not detected.." + System.Runtime.InteropServices.RuntimeInformation.OSDescription);          
        }

        // With no free port the request fails, and the caller reports that no game server is
        // available.
        if (this.availablePortList.Count <= 0)
        {
            Debug.Log("game limit met. probably shouldn't be happening");
            return false;
        }

        // Always the head of the list, so a port reinserted after a failed launch is tried first
        // again.
        int portToUse = this.availablePortList[0];

        this.availablePortList.Remove(portToUse);


        LobbyGame lobbyGame = new LobbyGame(portToUse, gs, hcdl, c);
        // The game is registered before the process starts, so the lobby's LOBBY_CREATED, keyed by
        // this port, finds it.
        this.usedPorts.Add(portToUse, lobbyGame);

        using System.Diagnostics.Process proc = new System.Diagnostics.Process();
        // The lobby process receives its port, the game secret it must send back and the host id;
        // with port 7001 the arguments begin "--port 7001 --secret" followed by the secret.
        proc.StartInfo.Arguments =  "--port " + portToUse.ToString()+ " --secret "+lobbyGame.secret+" --hostId "+lobbyGame.hostId;
        // Trailing slashes are trimmed because a backslash right before the closing quote would
        // escape that quote under Windows argument parsing.
        proc.StartInfo.Arguments += " -settingsDir \"" + DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH.TrimEnd('/','\\') + "\"";

        // When Application.consoleLogPath is set, each lobby logs into that same folder as
        // TyrantLobbyServer-<port>.log, for example TyrantLobbyServer-7001.log; otherwise no log
        // argument is passed.
        string logDirFromConsoleEditor = string.IsNullOrEmpty(Application.consoleLogPath) ? null : Path.GetDirectoryName(Application.consoleLogPath);
        if(!string.IsNullOrEmpty(logDirFromConsoleEditor))
            proc.StartInfo.Arguments += " -logFile \"" + Path.Combine(logDirFromConsoleEditor, "TyrantLobbyServer-" + portToUse.ToString() + ".log") + "\"";
        
        proc.StartInfo.FileName = execName;

        Debug.Log("trying to start app..." + proc.StartInfo.FileName + " on port " + portToUse.ToString() + " and host id "+lobbyGame.hostId);

        try
        {
            // Returns once launched; the process's own start-up and its LOBBY_CREATED message
            // arrive later over the network, not through this call.
            proc.Start();

        }
        catch (Exception e)
        {

            Debug.Log("could not start lobby server " + execName + ": " + e.Message);
            // A failed launch undoes the reservation, returning the port to the front of the free
            // list.
            this.usedPorts.Remove(portToUse);
            this.availablePortList.Insert(0, portToUse);

            return false;
        }


        // Leaving the method disposes the Process object, which releases its handle without
        // stopping the launched server.
        return true;
    }
    protected override void OnClientDisconnect(TyrantServerClient c)
    {
        // Only lobby clients free a port; their name was set to the port on LOBBY_CREATED, so a
        // client whose name does not parse as a number frees nothing.
        base.OnClientDisconnect(c);
        if (c.isLobby)
        {
            int portOut;
            if (Int32.TryParse(c.clientName, out portOut))
            {
                // The freed port goes to the end of the list and its game leaves usedPorts, so the
                // game vanishes from listing and joining and its name becomes free.
                this.availablePortList.Add(portOut);
                this.usedPorts.Remove(portOut);
            }
        }
    }
}
