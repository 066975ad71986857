using System;

/// <summary>
/// The servers' settings: ports, the game-server program and its timeouts.
/// </summary>
[Serializable]
public class ServerSettings : TyrantSerializable
{
    public const string FILE_NAME = "ServerSettings.xml";

    [Serializable]
    public class ChatServerSettings
    {
        public int port;
        /// <summary>Chat lines a newcomer is sent.</summary>
        public int initialMessageCount = 20;
    }

    [Serializable]
    public class MatchMakingServerSettings
    {
        public int port;
        /// <summary>Game servers at once; they take the ports after the matchmaking port.</summary>
        public int gameLimit = 10;
    }

    [Serializable]
    public class LobbyServerSettings
    {
        /// <summary>The game-server program, relative to the game folder.</summary>
        public string windowsExec;
        public string linuxExec;
        /// <summary>Seconds a game server without its host waits before it quits.</summary>
        public float timeoutEmpty = 60f;
        /// <summary>Seconds a game server without any incoming message waits before it quits.</summary>
        public float timeoutReset = 600f;
    }

    /// <summary>Sends messages as strings; no reader understands that, so it stays false.</summary>
    public bool stringMessages;
    public bool networkingLogEnabled;
    public ChatServerSettings chatServer = new ChatServerSettings();
    public MatchMakingServerSettings matchMakingServer = new MatchMakingServerSettings();
    public LobbyServerSettings lobbyServer = new LobbyServerSettings();
}
