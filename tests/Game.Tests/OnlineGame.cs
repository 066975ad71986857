using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The servers program (matchmaking and chat, which starts the lobby servers itself) with the given lobby-server
/// limits, and a player in this process's master room: the paths of the lobby screens and helpers to drive and read
/// them. Dispose ends the servers with the lobby servers they started, and removes what the programs beside the
/// tests wrote (custom content, game logs).
/// </summary>
public sealed class OnlineGame : IDisposable
{
    public const string RIGHT = "main canvas/main panel/right panel/";
    public const string CREATE = RIGHT + "game lobby panel/CreateGameCanvas/CreateCustomPanel/";
    public const string JOIN = RIGHT + "game lobby panel/JoinCustomGameCanvas/JoinCustomGamePanel/";
    public const string ROWS = JOIN + "GamesPanel/Game List/Scroll View/Viewport/Content/";
    public const string LOBBY = RIGHT + "game lobby panel/LobbyCanvas/LobbyPanel/";
    public const string PICKER = RIGHT + "game lobby panel/PlayerChooseCanvas/PlayerChoosePanel/";
    public const string ERROR = "popup holder/error canvas/popup panel/error message";

    public readonly TestGame game = new TestGame();
    public readonly StringBuilder serverOut = new StringBuilder();
    readonly Process server;
    readonly string[] created;

    public OnlineGame(int gameLimit = 10, float timeoutEmpty = 5f, float timeoutReset = 60f)
    {
        created = new[] { "Custom", "GameLogs" }.Select(name => Path.Combine(AppContext.BaseDirectory, name))
            .Where(folder => !Directory.Exists(folder)).ToArray();
        string settings = game.Settings("server");
        string file = Path.Combine(settings, ServerSettings.FILE_NAME);
        ServerSettings limits = new ServerSettings().Load(file);
        limits.matchMakingServer.gameLimit = gameLimit;
        limits.lobbyServer.timeoutEmpty = timeoutEmpty;
        limits.lobbyServer.timeoutReset = timeoutReset;
        limits.Save(file);
        server = TestGame.Host(serverOut, "server", "-settingsDir", settings);
        GameTypeLibrary.UseDisk = true;
        Assert.True(TestGame.FramesUntil(() => TestGame.Listening(game.matchMakingPort)), "the matchmaking server doesn't listen");
    }

    /// <summary>The port of the first game server.</summary>
    public int LobbyPort { get { return game.matchMakingPort + 1; } }

    public static TyrantGameAndLobbyClient Client { get { return GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>(); } }

    /// <summary>This process's player in the lobby, as its server last showed it; null before.</summary>
    public static LobbyPlayer Me
    {
        get
        {
            LobbyPlayer me;
            GameLobbyXML lobby = Client.gameLobbyXML;
            return lobby != null && lobby.playerMap != null && lobby.playerMap.TryGetValue(Client.playerId, out me) ? me : null;
        }
    }

    public void Run(string command) { game.commands.Run(command); }

    /// <summary>Runs the command, then frames until the condition holds.</summary>
    public void Until(string command, Func<bool> condition, string what)
    {
        Run(command);
        Assert.True(TestGame.FramesUntil(condition, 20f), what + "\n" + string.Join("\n", Chat()) + "\n" + serverOut);
    }

    /// <summary>Creates a game named so, after the other commands (on the create panel), and is its host.</summary>
    public void Create(string name, params string[] commands)
    {
        Run("click " + RIGHT + "right button panel/create custom button");
        Run("type " + CREATE + "GameNameInputField " + name);
        foreach (string command in commands) Run(command);
        Until("click " + CREATE + "create button", () => MainLobbyManager._instance.inLobby && Me != null && Me.isHost, "no lobby");
    }

    /// <summary>The text at the path (as show prints it), or null.</summary>
    public static string TextAt(string path)
    {
        GameObject go = Commands.Find(path);
        return go == null ? null : go.GetComponent<Text>().text;
    }

    /// <summary>The text at the path in the join panel's list, asking the server for the list again (it is
    /// asked every 5 s).</summary>
    public static string Listed(string path)
    {
        GameObject.Find("Clients").GetComponent<TyrantMatchMakingClient>().currentTimer = 0;
        return TextAt(path);
    }

    /// <summary>The lines of a chat channel.</summary>
    public static string[] Chat(string channel = "Game")
    {
        GameObject lines = GameObject.Find("main canvas/main panel/left panel/chat panel/" + channel + "/chat scroll view/Viewport/chat messages");
        return lines == null ? new string[0] : lines.GetComponentsInChildren<InputField>().Select(field => field.text).ToArray();
    }

    public static bool ChatShows(string text) { return Chat().Any(line => line.Contains(text)); }

    public void Dispose()
    {
        server.Kill(true);
        server.WaitForExit();
        game.Dispose();
        foreach (string folder in created)
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}
