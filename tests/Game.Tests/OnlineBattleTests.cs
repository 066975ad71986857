using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("player loop")]
public class OnlineBattleTests
{
    const string FLAGS = OnlineGame.LOBBY + "Flags Panel/";

    static BattleSimulation Sim { get { return BattleManager._instance.sim; } }
    static SaltGameClientHelper Helper { get { return OnlineGame.Client.clientHelper; } }

    static GameMessage[] FromServer(BattleConstants.BATTLE_EVENTS kind)
    {
        return GameObject.Find("DebugMultiplayer").GetComponent<DebugActionSaver>().das.actions
            .Where(a => a.debugActionType == DebugAction.DebugActionType.SERVERMESSAGE && a.gm.networkingFunction != NetworkingConstants.NETWORK_FUNCTIONS.SEND_FRESH_GAME_STATE
                && a.gm.battleEvent == kind).Select(a => a.gm).ToArray();
    }

    static StringBuilder server;

    static void Bob(Process bob, params string[] commands)
    {
        bob.StandardInput.Write(string.Join("\n", commands) + "\n");
        bob.StandardInput.Flush();
    }

    static string Story()
    {
        if (BattleManager._instance == null || GameObject.Find("DebugMultiplayer") == null) return "";
        return string.Join("\n", Sim.localActivations.Values.Select(a => "local " + a.turn + " " + a.unitId + " " + Move.Describe(a.premove) + " " + a.healthBefore + " " + a.syncSummary))
            + "\n" + string.Join("\n", GameObject.Find("DebugMultiplayer").GetComponent<DebugActionSaver>().das.actions.Select(a => a.frame + " " + a.debugActionType + " " + a.gm.battleEvent + " " + a.gm.id + " t" + a.gm.turnCounter + " " + Move.Describe(a.gm.contents2 as Move) + " " + a.gm.floatField + " " + a.gm.message))
            + "\nrollbacks " + Sim.rollbackCount;
    }

    // Frames of the real time that passed (as the program runs them, so this client keeps the server's pace)
    // until the condition holds, for at most 30 s.
    static void Until(Func<bool> done, string what, StringBuilder output)
    {
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > 30) Assert.Fail(what + " (phase " + (BattleManager._instance == null || Sim == null ? "-" : Sim.battleData.levelPhase + ", turn " + Sim.battleData.turnCounter) + ")\n" + Story() + "\n" + output + "\nserver:\n" + server);
            System.Threading.Thread.Sleep(5);
            double now = clock.Elapsed.TotalSeconds;
            PlayerLoop.Frame((float)Math.Min(now - last, 0.1));
            last = now;
        }
    }

    // Alice (this process) hosts with a bot on her team, Bob (a client program) joins by typed commands; all
    // deploy, Bob through a click on a tile. Alice's order for Bob's unit is refused by the server and her
    // premove of it goes back to the server's; her queued ability is echoed and activated by the server and run
    // the same here. A premove forced into Bob's unit here differs from the server's activation: the client rolls
    // back and catches up. Units without orders bleed to death, the deaths come from the server, the battle ends.
    [Fact]
    public void TwoClientsDeployQueueAreRefusedAndCatchUpWithTheServer()
    {
        var bobOut = new StringBuilder();
        var faults = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception || text.Contains("DESYNC")) faults.Add(text + "\n" + stack); };
        Application.logMessageReceived += onLog;
        Process bob = null;
        using (var online = new OnlineGame())
        {
            server = online.serverOut;
            try
            {
                online.game.Settings("alice", "Alice");
                online.game.MasterRoom("alice");
                online.Create("Duel");
                online.Run("click " + FLAGS + "Team Flag(Clone)/button");
                online.Until("click " + OnlineGame.PICKER + "Brawler male button", () => OnlineGame.Me.lobbyUnits.Count == 1, "no unit");
                online.Run("type " + TestGame.CHAT + "chat input field /bot ally 1 easy");
                online.Until("click " + TestGame.CHAT + "send button", () => OnlineGame.Client.gameLobbyXML.playerMap.Values.Any(p => p.isBot && p.isReady), "no bot");

                bob = TestGame.Host(bobOut, "client", "-settingsDir", online.game.Settings("bob", "Bob"));
                Bob(bob, "wait 2", "click " + OnlineGame.RIGHT + "right button panel/join custom button",
                    "type " + OnlineGame.JOIN + "GameNameInputField Duel", "click " + OnlineGame.JOIN + "join button");
                Until(() => OnlineGame.Client.gameLobbyXML.playerMap.Values.Any(p => p.playerName == "Bob"), "Bob not in", bobOut);
                Bob(bob, "wait 1", "click " + FLAGS + "Team Flag(Clone)#2/button", "click " + OnlineGame.PICKER + "Brawler male button", "wait 1",
                    "click " + OnlineGame.LOBBY + "ready button");
                Until(() => OnlineGame.Client.gameLobbyXML.playerMap.Values.Any(p => p.playerName == "Bob" && p.isReady && p.lobbyUnits.Count == 1), "Bob not ready", bobOut);
                online.Run("click " + OnlineGame.LOBBY + "HostButtons/start game button");
                Until(() => Helper != null && BattleManager._instance != null && Sim != null
                    && Sim.battleData.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment, "no deployment", bobOut);

                int bot = OnlineGame.Client.gameLobbyXML.playerMap.Values.Single(p => p.isBot).playerId;
                int[] bots = Sim.battleData.battleUnits.Keys.Where(id => Sim.battleData.GetPlayerFromUnit(id).playerId == bot).ToArray();
                int me = Sim.battleData.battleUnits.Values.Single(u => Sim.battleData.GetPlayerFromUnit(u.unitId).playerId == OnlineGame.Client.playerId).unitId;
                int his = Sim.battleData.battleUnits.Keys.Single(id => id != me && !bots.Contains(id));
                HexCoordinates mine = Sim.FreeDeployTiles(me)[0], theirs = Sim.FreeDeployTiles(his)[0];
                BattleStage.ClickTile(mine.X, mine.Z);
                string tile = "tile " + theirs.X + " " + theirs.Z;
                // Bob's program loaded the battle later, so its deployment may not have begun yet: he clicks again.
                var clock = Stopwatch.StartNew();
                for (int i = 0; i < 8 && !FromServer(BattleConstants.BATTLE_EVENTS.UNIT_DEPLOYED).Any(gm => gm.id == his); i++)
                {
                    Bob(bob, tile);
                    clock.Restart();
                    Until(() => FromServer(BattleConstants.BATTLE_EVENTS.UNIT_DEPLOYED).Any(gm => gm.id == his) || clock.Elapsed.TotalSeconds > 1.5, "", bobOut);
                }
                Until(() => FromServer(BattleConstants.BATTLE_EVENTS.UNIT_DEPLOYED).Length == 2 + bots.Length, "not deployed", bobOut);
                Assert.Equal(new[] { mine.X, mine.Z, theirs.X, theirs.Z },
                    new[] { Sim.battleData.battleUnits[me].gridX, Sim.battleData.battleUnits[me].gridZ, Sim.battleData.battleUnits[his].gridX, Sim.battleData.battleUnits[his].gridZ });

                // Bob's unit is not Alice's: the server refuses, and her premove for it is the server's (none).
                Helper.RequestQueueAbility(his, new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(DirectionUtility.sideHexagonDirections.west)));
                Until(() => FromServer(BattleConstants.BATTLE_EVENTS.REQUEST_REJECTED).Length == 1, "not refused", bobOut);
                Assert.Null(Sim.battleData.battleUnits[his].clientPremove);
                Assert.Null(Sim.battleData.battleUnits[his].premove);
                Assert.Null(Sim.battleData.battleUnits[his].confirmedPremove);

                // Alice's first ability goes to the server and comes back.
                Move slam = new Move(BattleUnitSerializable.UnitAction.abilityOne, new MoveDirection(1, 0, DirectionUtility.sideHexagonDirections.east));
                Helper.RequestQueueAbility(me, slam);
                Until(() => FromServer(BattleConstants.BATTLE_EVENTS.UNIT_MOVEMENT).Any(gm => gm.id == me), "no echo", bobOut);

                // Bob's unit waits for his order on its turn: a premove the server never had is forced in here, and
                // acts at once; the server's activation (Bob's skip) differs, so the client rolls back and catches up.
                Until(() => Sim.battleData.levelPhase == BattleSerializable.LevelPhaseType.Pause && Sim.ActiveUnit.unitId == his, "not Bob's turn", bobOut);
                int rollbacks = Sim.rollbackCount;
                BattleUnitSerializable forced = Sim.battleData.battleUnits[his];
                forced.confirmedPremove = forced.clientPremove = new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(DirectionUtility.sideHexagonDirections.northWest));
                Bob(bob, "key Space");
                Until(() => FromServer(BattleConstants.BATTLE_EVENTS.SERVER_ACTIVATION).Any(gm => gm.id == his) && Sim.rollbackCount > rollbacks && !Sim.fastForwarding,
                    "no rollback", bobOut);
                GameMessage served = FromServer(BattleConstants.BATTLE_EVENTS.SERVER_ACTIVATION).First(gm => gm.id == his);
                Until(() => Sim.localActivations.ContainsKey(served.turnCounter), "not caught up", bobOut);
                Assert.Equal(BattleUnitSerializable.UnitAction.skip, ((Move)served.contents2).action);
                Assert.True(Move.Same((Move)served.contents2, Sim.localActivations[served.turnCounter].premove));
                Assert.Equal(served.message, Sim.localActivations[served.turnCounter].syncSummary);

                // Alice's ability acts on her unit's first turn, here as on the server.
                Until(() => Sim.localActivations.Values.Any(a => a.unitId == me && a.verified), "no activation", bobOut);
                served = FromServer(BattleConstants.BATTLE_EVENTS.SERVER_ACTIVATION).First(gm => gm.id == me);
                Assert.True(Move.Same(slam, Sim.localActivations[served.turnCounter].premove) && Move.Same(slam, (Move)served.contents2));
                Assert.Equal(served.message, Sim.localActivations[served.turnCounter].syncSummary);

                // Units without orders bleed to death on the server, whose deaths are reported; the battle ends here.
                Func<int[]> reported = () => FromServer(BattleConstants.BATTLE_EVENTS.UNIT_DEATH).SelectMany(gm => gm.message.Split(' ')).Select(int.Parse).ToArray();
                Until(() => Sim.battleData.levelPhase >= BattleSerializable.LevelPhaseType.VICTORY_FINAL
                    && Sim.battleData.battleUnits.Values.Where(u => u.health <= 0f).All(u => reported().Contains(u.unitId)), "no end", bobOut);
                Assert.Equal(1, Sim.battleData.battleTeams.Count(team => team.battlePlayers.Any(p => p.units.Any(u => Sim.battleData.battleUnits[u.unitId].health > 0f))));
                // The bot on Alice's team deployed and played through the server.
                Assert.Equal(bots.Length, FromServer(BattleConstants.BATTLE_EVENTS.UNIT_DEPLOYED).Count(gm => bots.Contains(gm.id)));
                Assert.Contains(FromServer(BattleConstants.BATTLE_EVENTS.UNIT_MOVEMENT), gm => bots.Contains(gm.id));
                Assert.Empty(faults);
                // (MoonSharp prints its own failed look for a Unity script loader, which it then does without.)
                string[] bobFaults = bobOut.ToString().Split('\n').Where(line => line.Contains("Exception") && !line.StartsWith("Error initializing UnityScriptLoader")
                    && !line.TrimStart().StartsWith("at ")).ToArray();
                Assert.Empty(bobFaults);
                Assert.DoesNotContain("DESYNC", bobOut.ToString());
            }
            finally
            {
                if (bob != null && !bob.HasExited) bob.Kill();
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
