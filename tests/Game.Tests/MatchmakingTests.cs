using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("player loop")]
public class MatchmakingTests
{
    const string CLOSE_ERROR = "click popup holder/error canvas/popup panel/close button";

    // Alice's program creates a game with a password and her custom rules through the server, which starts its
    // lobby server. Bob (in this process) finds it in the list, is refused a wrong password, a gone game, a game
    // of the same name and one that fails validation, then joins with the password and downloads the rules.
    [Fact]
    public void ACreatedGameIsListedAndJoinedWithItsPasswordAndRules()
    {
        var rules = new GameTypePackage { name = "Sudden Death", author = "Alice" };
        string aliceRules = Path.Combine(AppContext.BaseDirectory, "Custom", "Download", "sudden death.xml");
        var aliceOut = new StringBuilder();
        Process alice = null;
        using (var online = new OnlineGame())
        {
            try
            {
                rules.Save(aliceRules);
                alice = TestGame.Host(aliceOut, "client", "-settingsDir", online.game.Settings("alice", "Alice"));
                alice.StandardInput.Write(string.Join("\n", "wait 0.5", "click " + OnlineGame.RIGHT + "right button panel/create custom button",
                    "type " + OnlineGame.CREATE + "GameNameInputField Duel", "type " + OnlineGame.CREATE + "PasswordInputField pw",
                    "pick " + OnlineGame.CREATE + "rules dropdown Sudden Death", "click " + OnlineGame.CREATE + "create button", ""));
                online.game.Settings("bob", "Bob");
                online.game.MasterRoom("bob");
                string row = OnlineGame.ROWS + online.LobbyPort;
                online.Until("click " + OnlineGame.RIGHT + "right button panel/join custom button", () => OnlineGame.Listed(row + "/players text") == "1/8",
                    "no game listed\n" + aliceOut);
                Assert.Equal("Duel", OnlineGame.TextAt(row + "/name text"));
                Assert.Equal("Alice", OnlineGame.TextAt(row + "/host text"));
                Assert.Equal("password", OnlineGame.TextAt(row + "/password text"));
                online.Run("click " + row);
                Assert.Equal("selected", OnlineGame.TextAt(row + "/selected text"));
                Assert.Equal("Duel", GameObject.Find(OnlineGame.JOIN + "GameNameInputField").GetComponent<InputField>().text);

                Refused(online, "type " + OnlineGame.JOIN + "GamePasswordInputField nope", "click " + OnlineGame.JOIN + "join button", "Wrong password.");
                Refused(online, "type " + OnlineGame.JOIN + "GameNameInputField Gone", "click " + OnlineGame.JOIN + "join button", "Game does not exist anymore.");
                online.Run("click " + OnlineGame.RIGHT + "right button panel/create custom button");
                Refused(online, "type " + OnlineGame.CREATE + "GameNameInputField Duel", "click " + OnlineGame.CREATE + "create button", "Game name already exists.");
                online.Run("type " + OnlineGame.CREATE + "GameNameInputField Other");
                Refused(online, "type " + OnlineGame.CREATE + "TeamsInputField 0", "click " + OnlineGame.CREATE + "create button", "Problem creating game. Server validation problem.");

                online.Run("click " + OnlineGame.RIGHT + "right button panel/join custom button");
                online.Run("type " + OnlineGame.JOIN + "GameNameInputField Duel");
                online.Run("type " + OnlineGame.JOIN + "GamePasswordInputField pw");
                online.Until("click " + OnlineGame.JOIN + "join button", () => OnlineGame.ChatShows("Downloaded the custom rules Sudden Death by Alice"), "no rules");
                Assert.True(File.Exists(Path.Combine(online.game.root, "bob", "Custom", "Download", rules.Hash() + ".xml")));
                Assert.Contains(OnlineGame.Client.gameLobbyXML.playerMap.Values, player => player.playerName == "Alice" && player.isHost);
                Assert.False(OnlineGame.Me.isHost);
            }
            finally
            {
                if (alice != null && !alice.HasExited) alice.Kill();
                File.Delete(aliceRules);
            }
        }
    }

    // Runs the commands on the screen, the last of which the server refuses with that error.
    static void Refused(OnlineGame online, string command, string refused, string error)
    {
        online.Run(CLOSE_ERROR);
        online.Run(command);
        online.Until(refused, () => OnlineGame.TextAt(OnlineGame.ERROR) == error, "not refused: " + error);
    }

    // The lobby server reports its players and settings: the game stays listed with them; when its host leaves,
    // the matchmaking server drops the game and frees the port, and the lobby server quits (timeoutEmpty). The
    // next game gets the port (one game at a time), and its lobby server quits when nothing comes (timeoutReset).
    [Fact]
    public void TheLobbyServerReportsToMatchmakingAndQuitsWhenLeftOrIdle()
    {
        using (var online = new OnlineGame(gameLimit: 1, timeoutEmpty: 3f, timeoutReset: 5f))
        {
            online.game.Settings("alice", "Alice");
            online.game.MasterRoom("alice");
            online.Create("Life");
            string row = OnlineGame.ROWS + online.LobbyPort + "/";
            MainLobbyManager.ShowJoinCustomGameCanvas();
            Func<string, Func<bool>> listed = players => () => OnlineGame.Listed(row + "players text") == players;
            Assert.True(TestGame.FramesUntil(listed("1/8"), 30f));
            Assert.Equal("Life", OnlineGame.TextAt(row + "name text"));
            // A stranger that claims the game's port with a wrong secret, then goes, takes nothing with it: the game
            // is counted on below.
            using (var stranger = new TcpClient("127.0.0.1", online.game.matchMakingPort))
            {
                var claim = new LobbyMessage();
                claim.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED;
                claim.name = online.LobbyPort.ToString();
                claim.secret = "wrong";
                byte[] bytes = claim.ToByteArray();
                stranger.GetStream().Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                stranger.GetStream().Write(bytes, 0, bytes.Length);
                Thread.Sleep(200);
            }
            Thread.Sleep(200);

            online.Run("type main canvas/main panel/left panel/chat panel/chat input field /bot");
            online.Until("click main canvas/main panel/left panel/chat panel/send button", listed("2/8"), "no bot counted");

            online.Run("click " + OnlineGame.LOBBY + "settings button");
            online.Run("type " + OnlineGame.CREATE + "PlayersInputField 6");
            online.Until("click " + OnlineGame.CREATE + "create button", listed("2/6"), "the new settings aren't listed");

            online.Until("click " + OnlineGame.LOBBY + "leave button", listed(null), "the game is still listed");
            Assert.True(TestGame.FramesUntil(() => !TestGame.Listening(online.LobbyPort), 30f), "the lobby server doesn't quit");

            online.Create("Life");
            Assert.True(TestGame.Listening(online.LobbyPort));
            Assert.True(TestGame.FramesUntil(() => !TestGame.Listening(online.LobbyPort), 30f), "the idle lobby server doesn't quit");
        }
    }
}
