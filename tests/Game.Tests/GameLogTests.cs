/*
 * Game-log tests sharing one TestGame and a handler on Application.logMessageReceived that records
 * each logged exception; each test ends by asserting none were logged, and Dispose removes the
 * handler, clears the certificate callback and disposes the LogHost and game. The first test plays
 * a server game here with BattleSimulation and SaltGameServerHelper, checks the shipped zips, then
 * uses the game-runner panel to download and replay it, comparing Summary strings of matching
 * turns. The second drives the demo battle through DebugController and DebugMultiplayer buttons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>
/// Game logs: a short game's server half played headless as TyrantGameAndLobbyServer plays it and shipped on quit to
/// the log host stand-in (on a free loopback port, its certificate trusted in this process only), then downloaded,
/// formatted and replayed from the master room's game-runner panel; and the demo's debug tools.
/// </summary>
[Collection("player loop")]
public class GameLogTests : IDisposable
{
    /// <summary>
    /// Hierarchy paths that "click" and "type" commands prefix to reach objects in the master room.
    /// </summary>
    const string RUNNER = "main canvas/main panel/right panel/game lobby panel/GameRunnerCanvas/GameRunnerPanel/";
    const string BUTTONS = "main canvas/main panel/right panel/right button panel/";
    readonly TestGame game = new TestGame();
    readonly List<string> faults = new List<string>();
    LogHost host;

    public GameLogTests()
    {
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string text, string stack, LogType type)
    {
        if (type == LogType.Exception) faults.Add(text + "\n" + stack);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        // Clearing the callback puts certificate checks back to the default for later tests in the
        // process.
        ServicePointManager.ServerCertificateValidationCallback = null;
        if (host != null) host.Dispose();
        game.Dispose();
    }

    /// <summary>
    /// Sends nothing: the test reads outcomes from the simulation and the helper's
    /// receivedMessages.
    /// </summary>
    class Sender : IGameMessageSender
    {
        public void BroadcastToEveryone(GeneralNetworkingMessage message) { }
        public void SendTo(GeneralNetworkingMessage message, TyrantServerClient client) { }
    }

    /// <summary>The stand-in on a free port; this process trusts its certificate and no other unknown one.</summary>
    void StartLogHost()
    {
        // Port 0 lets the host take a free port, read back through host.port for the ship address.
        host = new LogHost(0, Path.Combine(game.root, "loghost"));
        string pinned = host.certificate.GetCertHashString();
        // A certificate passes with no errors or when its hash equals the host's, so only this
        // host's certificate gets past a failed check.
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            errors == SslPolicyErrors.None || certificate != null && certificate.GetCertHashString() == pinned;
    }

    /// <summary>
    /// The server of a game of two players with a unit each, in the folder of a "server" program: the players deploy
    /// where they choose, then each turn's unit waits a little and turns; every step takes the requests, then ticks
    /// 20 ms. After the given turns it ships its logs as TyrantGameAndLobbyServer.OnApplicationQuit does.
    /// </summary>
    BattleSimulation PlayServer(string gameName, int turns, out ulong lastFrame)
    {
        game.Settings("server");
        Application.dataPath = Path.Combine(game.root, "server", "host_Data");
        MasterSettings.LoadContent(ContentSource.Base.folder);
        var rules = new GameSettings();
        rules.gameName = gameName;
        rules.captureGameLogs = true;
        rules.gameSpeed = 10f;
        var lobby = new GameLobbyXML();
        lobby.ServerInit();
        lobby.AddRandomTeam();
        lobby.AddRandomTeam();
        var seats = new Dictionary<int, TyrantServerClient>();
        // One seat per job: each player joins, moves to the team type at its own id, and gets one
        // male unit of that job; the asserts make a lobby refusal fail here, not later in the
        // battle.
        foreach (JobUtility.JobEnum job in new[] { JobUtility.JobEnum.Brawler, JobUtility.JobEnum.Spatulamancer })
        {
            var seat = new TyrantServerClient(null);
            seat.clientName = job.ToString();
            seat.playerId = lobby.AddPlayerToLobby(seat);
            Assert.True(lobby.ForceMovePlayer(seat.playerId, lobby.activePlayableTeams[seat.playerId].teamType));
            Assert.True(lobby.AddUnitIfAllowed(seat.playerId, job, GenderUtility.GenderEnum.MALE, rules));
            seats[seat.playerId] = seat;
        }
        HexCellDataList map = new HexCellDataList().Load();
        var logs = BattleLogs.Create(DirectoryConstants.GAMES_LOG_PATH, gameName, true, true, true, false);
        var sim = new BattleSimulation(lobby.BuildBattle(rules), rules, BattleMap.FromCellData(map), new SimulationSettings(), logs);
        var server = new SaltGameServerHelper(new Sender(), sim);
        sim.StartBattle();
        BattleSerializable bs = sim.battleData;
        int waited = 0, requests = 0;
        // Runs until turnCounter passes the requested turns; each pass may inject messages, then
        // ticks the helper by 20.
        while (bs.turnCounter <= turns)
        {
            // Maps a unit to its seat through its player, so each message arrives as from that
            // unit's owner.
            Func<int, TyrantServerClient> owner = unit => seats[bs.GetPlayerFromUnit(unit).playerId];
            // Deploy orders go once, at frame 300 while deployment is open and no turn order
            // exists; each unit takes the second entry of FreeDeployTiles facing east.
            if (bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment && bs.unitTurnOrder.Count == 0 && server.frame == 300)
            {
                foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
                {
                    var deploy = new GameMessage();
                    deploy.battleEvent = BattleConstants.BATTLE_EVENTS.DEPLOY;
                    deploy.id = (byte)unit.unitId;
                    deploy.contents = sim.FreeDeployTiles(unit.unitId)[1];
                    var facing = new Move();
                    facing.moveDirection.endTileFacing = DirectionUtility.sideHexagonDirections.east;
                    deploy.contents2 = facing;
                    server.HandleGameMessage(owner(unit.unitId), deploy);
                }
            }
            // waited counts steps spent in Pause and is reset below in any other phase, so each
            // pause gets one order on its 30th step.
            if (bs.levelPhase == BattleSerializable.LevelPhaseType.Pause && ++waited == 30)
            {
                BattleUnitSerializable unit = sim.ActiveUnit;
                var order = new GameMessage();
                order.battleEvent = BattleConstants.BATTLE_EVENTS.PLAYERACTION;
                order.id = (byte)unit.unitId;
                // Skip with the facing turned 60 degrees: a unit at 300 gets (300 + 60) % 360 = 0.
                order.contents2 = new Move(BattleUnitSerializable.UnitAction.Skip,
                    new MoveDirection((DirectionUtility.sideHexagonDirections)(((int)unit.hexDirection + 60) % 360)));
                order.turnCounter = bs.turnCounter;
                // intField numbers requests from 1, so afterwards requests counts the pause
                // orders, expected to equal turns.
                order.intField = ++requests;
                order.floatField = unit.health;
                server.HandleGameMessage(owner(unit.unitId), order);
            }
            if (bs.levelPhase != BattleSerializable.LevelPhaseType.Pause) waited = 0;
            server.Tick(20f);
            // A 5000-frame cap turns a game that stops advancing into a failure naming its phase
            // rather than an endless loop.
            Assert.True(server.frame < 5000, "the server's game got stuck in " + bs.levelPhase);
        }
        lastFrame = server.frame;
        Assert.Equal(turns, requests);
        // consoleLogPath is set only around the ship so Player.log, holding the "quitting" line,
        // goes into the zip; finally clears it even if shipping throws.
        Application.consoleLogPath = Path.Combine(game.root, "server", "Player.log");
        try
        {
            Debug.Log("quitting");
            GameLogShipper.Ship(rules, "server", map, server.receivedMessages, "https://127.0.0.1:" + host.port + "/logs/");
        }
        finally
        {
            Application.consoleLogPath = null;
        }
        return sim;
    }

    /// <summary>What a state shows: its turn and phase, and each unit's health, tile and facing.</summary>
    static string Summary(BattleSerializable bs)
    {
        // Health uses round-trip "R" text in the invariant culture, so states match only on
        // exactly equal health and no locale alters it; ordering by unit id keeps dictionary order
        // out.
        return bs.turnCounter + " " + bs.levelPhase + string.Concat(bs.battleUnits.Values.OrderBy(u => u.unitId).Select(u =>
            " " + u.unitId + ":" + u.health.ToString("R", CultureInfo.InvariantCulture) + ":" + u.gridX + "," + u.gridZ + ":" + u.hexDirection));
    }

    [Fact]
    public void AServerGameIsShippedListedDownloadedAndReplayedToItsLoggedState()
    {
        StartLogHost();
        // A random six-character suffix keeps each run's folder and zip names apart.
        string gameName = "Replay" + Guid.NewGuid().ToString("N").Substring(0, 6);
        ulong lastFrame;
        BattleSimulation server = PlayServer(gameName, 4, out lastFrame);
        int lastTurn = server.battleData.turnCounter;
        // A second player's zip in the same folder leaves the first one out.
        GameLogShipper.Ship(server.rules, "Ann", null, null, null);
        using (var zip = ZipFile.Read(Path.Combine(host.dir, gameName + ".server.zip")))
            Assert.Subset(new HashSet<string>(zip.EntryFileNames), new HashSet<string> { "gameSettings.xml", "map.xml",
                "frame-actions.log", "Player.log", "event.log", "states/1.xml", "states/" + lastTurn + ".xml" });
        using (var zip = ZipFile.Read(Path.Combine(DirectoryConstants.GAMES_LOG_PATH, gameName, gameName + ".Ann.zip")))
            Assert.DoesNotContain(zip.EntryFileNames, name => name.EndsWith(".zip"));

        string settings = game.Settings("player");
        var internals = new InternalSettings().Load(Path.Combine(settings, InternalSettings.FILE_NAME));
        // The player's hostLogLocation is pointed at this host's port and path before the master
        // room starts, so the runner downloads from it.
        internals.hostLogLocation = ":" + host.port + "/logs/";
        internals.Save(Path.Combine(settings, InternalSettings.FILE_NAME));
        game.MasterRoom("player");
        game.commands.Run("click " + BUTTONS + "game runner button");
        // The name is typed in upper case, while the replay folder is expected in lower case.
        game.commands.Run("type " + RUNNER + "GameNameInputField " + gameName.ToUpper());
        game.commands.Run("type " + RUNNER + "PlayerNameInputField Server");
        game.commands.Run("type " + RUNNER + "TurnInputField 1");
        game.commands.Run("click " + RUNNER + "run button");

        string replayDir = Path.Combine(internals.gameEventLoaderDir, gameName.ToLower(), "server");
        Assert.True(File.Exists(Path.Combine(replayDir, "init.xml")));
        Assert.True(File.Exists(Path.Combine(replayDir, "formatted states", lastTurn + ".xml")));
        Assert.Contains("UNIT_ACTION_ACTIVATION turn 1 ", File.ReadAllText(Path.Combine(replayDir, "activation.log")));
        BattleSerializable logged = new BattleSerializable().Load(Path.Combine(replayDir, "states", lastTurn + ".xml"));
        // The state file the runner saved for the last turn must equal the server simulation's
        // state for that turn.
        Assert.Equal(Summary(server.gameStates[lastTurn]), Summary(logged));

        PlayerLoop.Frame(0.02f);
        BattleManager bm = BattleManager._instance;
        Assert.NotNull(bm.testRunner);
        while (bm.frame < lastFrame) PlayerLoop.Frame(0.02f);
        Assert.Equal(Summary(logged), Summary(bm.sim.gameStates[lastTurn]));
        Assert.Equal(Summary(server.battleData), Summary(bm.sim.battleData));
        string activations = File.ReadAllText(Path.Combine(replayDir, "activation.log"));
        // Each turn from 1 to lastTurn - 1 must have its replayed sync summary in the downloaded
        // activation.log.
        Assert.All(Enumerable.Range(1, lastTurn - 1), turn => Assert.Contains(bm.sim.localActivations[turn].syncSummary, activations));
        Assert.Equal(server.localActivations.Values.Select(a => a.syncSummary), bm.sim.localActivations.Values.Select(a => a.syncSummary));

        // The overlay dumps the server messages the replay cached, to serverMessages.log in the working folder.
        string dump = Path.GetFullPath("serverMessages.log");
        // No dump may be left over, or the read below could pass without the button writing
        // anything.
        Assert.False(File.Exists(dump));
        game.commands.Run("click DebugMultiplayer/Canvas/DebugMultiplayerDisplay/SaveServerMessages");
        string dumped = File.ReadAllText(dump);
        File.Delete(dump);
        Assert.Contains("turn " + (lastTurn - 1) + " game messages", dumped);
        Assert.True(faults.Count == 0, string.Join("\n\n", faults));
    }

    [Fact]
    public void TheDemosDebugToolsSaveAndLoadAStateSwitchThePlayerFreezeRollBackAndReset()
    {
        game.Settings("player");
        game.MasterRoom("player");
        game.commands.Run("click " + BUTTONS + "demo button");
        PlayerLoop.Frame(0.02f);
        BattleManager bm = BattleManager._instance;
        Assert.NotNull(GameObject.Find("DebugController/Canvas/SavedFilePath"));
        while (bm.battleData.levelPhase < BattleSerializable.LevelPhaseType.BattleExecution) PlayerLoop.Frame(0.02f);
        PlayerLoop.Advance(1f);
        string saved = Summary(bm.battleData);
        game.commands.Run("type DebugController/Canvas/SavedFilePath saved.xml");
        game.commands.Run("click DebugController/Canvas/Save");
        Assert.True(File.Exists(Path.Combine(MasterSettings.instance.internalSettings.gameEventLoaderDir, "saved.xml")));

        // F2 switches the viewed player, seen as a new playerId on the controller.
        int viewed = PlayerController._instance.playerId;
        game.commands.Run("key F2");
        PlayerLoop.Frame(0.02f);
        Assert.NotEqual(viewed, PlayerController._instance.playerId);
        const string DISPLAY = "DebugMultiplayer/Canvas/DebugMultiplayerDisplay/";
        game.commands.Run("click " + DISPLAY + "FreezeMTL");
        PlayerLoop.Advance(0.5f);
        // While on, FreezeMTL holds minimumMoveTimer at 1000; the second click turns it off.
        Assert.Equal(1000f, bm.sim.minimumMoveTimer);
        game.commands.Run("click " + DISPLAY + "FreezeMTL");
        // The drain typed in the overlay holds, and the drain rate grows under it.
        game.commands.Run("type " + DISPLAY + "drain 2");
        // Sampling the rate after 1.5 s and again 0.5 s later shows it rising while the typed
        // drain holds.
        PlayerLoop.Advance(1.5f);
        float drain = bm.sim.currentHealthDrainPerSecond;
        PlayerLoop.Advance(0.5f);
        Assert.True(bm.sim.currentHealthDrainPerSecond > drain, "the drain rate doesn't grow");
        PlayerLoop.Advance(1f);
        // With more time run the state differs, so the Load below has something to undo.
        Assert.NotEqual(saved, Summary(bm.battleData));

        game.commands.Run("click DebugController/Canvas/Load");
        // Load restores the saved state at once, with no frame between.
        Assert.Equal(saved, Summary(bm.battleData));
        game.commands.Run("type " + DISPLAY + "TurnToResetTo 1");
        game.commands.Run("click " + DISPLAY + "Rollback");
        // Rolling back to turn 1 puts the battle in SETUP.
        Assert.Equal(1, bm.battleData.turnCounter);
        Assert.Equal(BattleSerializable.LevelPhaseType.SETUP, bm.battleData.levelPhase);
        game.commands.Run("click DebugController/Canvas/Reset");
        PlayerLoop.Frame(0.02f);
        // After a frame Reset has built a new BattleManager, and the debug controller's field is
        // found again.
        Assert.NotSame(bm, BattleManager._instance);
        Assert.NotNull(GameObject.Find("DebugController/Canvas/SavedFilePath"));
        Assert.True(faults.Count == 0, string.Join("\n\n", faults));
    }
}
