/*
 * One end-to-end test plays a hosted lobby through the UI. The OnlineGame harness runs the client,
 * the server and its lobby server, and the Run and Until commands click, type and pick on screen.
 * The static properties read the client's current copy of the lobby every time they are evaluated,
 * so each Until condition sees the latest state the server has sent. The steps depend on one
 * another in order: units, readiness, teams and bots build up the state that the start and the
 * final battle checks rely on.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the same named xUnit collection run one after another, not in parallel.
/// </summary>
[Collection("player loop")]
public class LobbyTests
{
    /// <summary>
    /// A plain clone name in these paths stands for the first match, and #2 or #3 for the later
    /// ones, as in the unit labels below.
    /// </summary>
    const string FLAGS = OnlineGame.LOBBY + "Flags Panel/";
    const string CHAT = "main canvas/main panel/left panel/chat panel/";

    /// <summary>
    /// Read again on every access, never cached, so a condition polled in Until sees each lobby
    /// update.
    /// </summary>
    static GameLobbyXML Lobby { get { return OnlineGame.Client.gameLobbyXML; } }

    static LobbyTeam MyTeam { get { return Lobby.GetLobbyTeamFromPlayerId(OnlineGame.Client.playerId); } }

    /// <summary>
    /// Gives the first bot or null, so the checks below assume at most one bot at a time.
    /// </summary>
    static LobbyPlayer Bot { get { return Lobby.playerMap.Values.FirstOrDefault(player => player.isBot); } }

    // Alice hosts a game with one unit of a class a team, through the server's lobby server, and plays its
    // lobby through the screen: a start refused while she has no team, a team and units (added, edited,
    // deleted), a unit refused once she is ready, teams added, removed, locked and unlocked, bots by button and
    // by command, chat, a change of settings that trims her units, and the start: the countdown, the game
    // leaving the list, and the battle's state.
    [Fact]
    public void TheHostPlaysTheLobbyThroughTheScreenAndStartsTheGame()
    {
        using (var online = new OnlineGame())
        {
            online.game.Settings("alice", "Alice");
            online.game.MasterRoom("alice");
            // The extra command clicks the class-unique toggle before the game is created.
            online.Create("Arena", "click " + OnlineGame.CREATE + "class unique toggle");
            Assert.True(OnlineGame.Client.gameSettings.classUnique);
            Assert.Equal(2, Lobby.activePlayableTeams.Count);

            // Until runs the command and then waits for the condition, and its last argument is
            // the failure message.
            online.Until("click " + OnlineGame.LOBBY + "HostButtons/start game button",
                () => OnlineGame.TextAt(OnlineGame.ERROR) == "Inactive players in lobby or not all players have units.", "start not refused");
            online.Run("click popup holder/error canvas/popup panel/close button");

            // Clicking the first team flag puts Alice on the first active team.
            online.Until("click " + FLAGS + "Team Flag(Clone)/button", () => MyTeam == Lobby.activePlayableTeams[0], "no team");
            string me = FLAGS + "Team Flag(Clone)/Panel/TeamPlayer(Clone)/";
            online.Until("click " + OnlineGame.PICKER + "Brawler male button", () => OnlineGame.Me.lobbyUnits.Count == 1, "no unit");
            online.Run("click " + me + "Add Button");
            online.Until("click " + OnlineGame.PICKER + "Spatulamancer female button", () => OnlineGame.Me.lobbyUnits.Count == 2, "no second unit");
            // With two units, the default cap seen in the rules tests, the Add Button is no longer
            // shown.
            Assert.Null(GameObject.Find(me + "Add Button"));
            // Labels read "Job (GENDER)", and #2 is the second unit added.
            Assert.Equal("Spatulamancer (FEMALE)", OnlineGame.TextAt(me + "LobbyUnits/LobbyUnit(Clone)#2/label"));
            online.Run("click " + me + "LobbyUnits/LobbyUnit(Clone)/Edit");
            // The edit replaces the first unit's job with Random and keeps the count.
            online.Until("click " + OnlineGame.PICKER + "Random random button", () => OnlineGame.Me.lobbyUnits[0].job == JobUtility.JobEnum.Random, "not edited");
            online.Until("click " + me + "LobbyUnits/LobbyUnit(Clone)#2/Delete", () => OnlineGame.Me.lobbyUnits.Count == 1, "not deleted");

            // The picker is open when she readies: the server refuses the unit, and says why.
            online.Run("click " + me + "Add Button");
            online.Until("click " + OnlineGame.LOBBY + "ready button", () => OnlineGame.Me.isReady, "not ready");
            // The refusal arrives as the same "Add unit failed" message the lobby raises for a
            // ready player.
            online.Until("click " + OnlineGame.PICKER + "Brawler male button", () => OnlineGame.TextAt(OnlineGame.ERROR) == "Add unit failed", "no refusal");
            online.Run("click popup holder/error canvas/popup panel/close button");
            // Unready again, so that later unit changes are allowed.
            online.Until("click " + OnlineGame.LOBBY + "unready button", () => !OnlineGame.Me.isReady, "still ready");

            // An inactive team is chosen, and the dropdown is picked by its name.
            TeamUtility.TeamType added = Lobby.inactivePlayableTeams[2].teamType;
            online.Run("pick " + OnlineGame.LOBBY + "HostButtons/team dropdown " + added);
            online.Until("click " + OnlineGame.LOBBY + "HostButtons/add team button", () => Lobby.activePlayableTeams.Count == 3, "no team added");
            // Finds which of the three flags shows the added team; Single fails if it is none or
            // more than one.
            string flag = Enumerable.Range(1, 3).Select(n => FLAGS + "Team Flag(Clone)#" + n + "/").Single(path => OnlineGame.TextAt(path + "team name") == added + " team");
            online.Until("click " + flag + "remove button", () => Lobby.activePlayableTeams.Count == 2, "not removed");
            // A removed team stays in allTeamsMap but is marked inactive.
            Assert.False(Lobby.allTeamsMap[added].active);
            online.Until("click " + OnlineGame.LOBBY + "HostButtons/lock button", () => Lobby.activePlayableTeams.All(team => team.locked), "not locked");
            online.Until("click " + OnlineGame.LOBBY + "HostButtons/unlock button", () => !MyTeam.locked, "not unlocked");

            // The bot joins the second flag's team and starts at HARD.
            online.Until("click " + FLAGS + "Team Flag(Clone)#2/+ Add bot button", () => Bot != null && Bot.botDifficulty == BotDifficulty.HARD, "no bot");
            string bot = FLAGS + "Team Flag(Clone)#2/Panel/TeamPlayer(Clone)/";
            // Clicking the button labelled Hard switches the bot to EASY.
            online.Until("click " + bot + "Hard button", () => Bot.botDifficulty == BotDifficulty.EASY, "same difficulty");
            online.Until("click " + bot + "X button", () => Bot == null, "bot still there");
            online.Run("type " + CHAT + "chat input field /bot hard");
            online.Until("click " + CHAT + "send button", () => Bot != null, "no bot by command");
            online.Run("type " + CHAT + "chat input field /kickbot");
            online.Until("click " + CHAT + "send button", () => Bot == null, "bot not kicked");
            online.Run("type " + CHAT + "chat input field /bot enemy 1");
            // "/bot enemy 1" brings a bot that is already ready and holds two units.
            online.Until("click " + CHAT + "send button", () => Bot != null && Bot.isReady && Bot.lobbyUnits.Count == 2, "no ready bot");
            online.Run("type " + CHAT + "chat input field hello");
            online.Until("click " + CHAT + "send button", () => OnlineGame.ChatShows("Alice</color>  <color=\"white\">hello"), "no chat");
            // Earlier events, the bot joining and the lock, also show in chat.
            Assert.True(OnlineGame.ChatShows(" (Hard bot) joined "));
            Assert.True(OnlineGame.ChatShows("has locked games"));

            online.Run("click " + me + "Add Button");
            online.Until("click " + OnlineGame.PICKER + "Spatulamancer male button", () => OnlineGame.Me.lobbyUnits.Count == 2, "no second unit");
            online.Run("click " + OnlineGame.LOBBY + "settings button");
            // The settings button reopens the create panel, already filled with the game's name.
            Assert.Equal("Arena", GameObject.Find(OnlineGame.CREATE + "GameNameInputField").GetComponent<UnityEngine.UI.InputField>().text);
            online.Run("type " + OnlineGame.CREATE + "UnitsPerPlayerInputField 1");
            // Lowering unitsPerPlayer to 1 makes the server trim Alice's two units to one.
            online.Until("click " + OnlineGame.CREATE + "create button", () => OnlineGame.Me.lobbyUnits.Count == 1, "units not trimmed");
            Assert.Equal(1, OnlineGame.Client.gameSettings.unitsPerPlayer);
            Assert.True(OnlineGame.ChatShows("Host Alice has changed the game / map settings. Some units have been adjusted or deleted."));

            // A listing row is found by the lobby server's port.
            string row = OnlineGame.ROWS + online.LobbyPort + "/name text";
            // Opens the join list so that Listed can read the row.
            MainLobbyManager.ShowJoinCustomGameCanvas();
            Assert.True(TestGame.FramesUntil(() => OnlineGame.Listed(row) == "Arena"));
            // Starting the game takes it off the list.
            online.Until("click " + OnlineGame.LOBBY + "HostButtons/start game button", () => OnlineGame.Listed(row) == null, "still listed");
            Assert.True(TestGame.FramesUntil(() => OnlineGame.ChatShows("Game starts in 3 seconds...")));
            Assert.True(TestGame.FramesUntil(() => OnlineGame.ChatShows("Game starts in 1 seconds...")));
            // Waits longer than the other checks for the client to get the battle state.
            Assert.True(TestGame.FramesUntil(() => OnlineGame.Client.isGameStarted, 10f), "no game state");
            BattleSerializable battle = OnlineGame.Client.battleData;
            // Two teams remain, because the added team was removed before the start.
            Assert.Equal(2, battle.battleTeams.Count);
            Assert.Contains(battle.battleTeams.SelectMany(team => team.battlePlayers), player => player.playerName == "Alice" && player.units.Count == 1);
            // The bot had two units, but the cap of one trimmed them as well, which leaves one
            // unit each.
            Assert.Contains(battle.battleTeams.SelectMany(team => team.battlePlayers), player => player.playerName.StartsWith("Bot ") && player.units.Count == 1);
        }
    }
}
