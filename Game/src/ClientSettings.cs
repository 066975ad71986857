using System;

/// <summary>
/// Where the client connects: the chat server, the matchmaking server (the game servers are on its
/// host), and the log upload.
/// </summary>
[Serializable]
public class ClientSettings : TyrantSerializable
{
    public const string FILE_NAME = "ClientSettings.xml";

    [Serializable]
    public class ServerAddress
    {
        public string ip = "127.0.0.1";
        public int port;
    }

    /// <summary>Sends messages as strings; no reader understands that, so it stays false.</summary>
    public bool stringMessages;
    public ServerAddress chatClient = new ServerAddress();
    public ServerAddress matchMakingClient = new ServerAddress();
    /// <summary>Where game logs are uploaded; empty for no upload.</summary>
    public string logUploadUrl;

    public string GetLogUploadUrl()
    {
        return logUploadUrl;
    }
}
