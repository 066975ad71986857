using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A game folder of the test's own in the temp folder: settings folders with the shipped files and loopback ports
/// chosen free, the master room built in this process through the host's scenes, and the host program started as
/// a process of its own. Dispose resets the player loop and deletes the folder.
/// </summary>
public sealed class TestGame : IDisposable
{
    public const string CHAT = "main canvas/main panel/left panel/chat panel/";
    public const string POPUP = "popup holder/popup canvas/popup panel/";

    public readonly string root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly int chatPort = FreePort();
    /// <summary>Free, and so are the game servers' ports that follow it.</summary>
    public readonly int matchMakingPort = FreePort(3);
    public readonly Commands commands = new Commands(new System.Collections.Concurrent.BlockingCollection<string>());

    /// <summary>The settings folder of a program named name: the shipped files (and content) with this test's
    /// ports; a playerName makes it a player who has chosen a name.</summary>
    public string Settings(string name, string playerName = null)
    {
        string dir = Path.Combine(root, name, "Settings");
        string shipped = Path.Combine(AppContext.BaseDirectory, "Settings");
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(dir, Path.GetRelativePath(shipped, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var client = new ClientSettings().Load(Path.Combine(dir, ClientSettings.FILE_NAME));
        client.chatClient.port = chatPort;
        client.matchMakingClient.port = matchMakingPort;
        client.Save(Path.Combine(dir, ClientSettings.FILE_NAME));
        var server = new ServerSettings().Load(Path.Combine(dir, ServerSettings.FILE_NAME));
        server.chatServer.port = chatPort;
        server.matchMakingServer.port = matchMakingPort;
        server.Save(Path.Combine(dir, ServerSettings.FILE_NAME));
        var internals = new InternalSettings().Load(Path.Combine(dir, InternalSettings.FILE_NAME));
        internals.gameEventLoaderDir = Path.Combine(root, name, "game_event_loader");
        internals.Save(Path.Combine(dir, InternalSettings.FILE_NAME));
        if (playerName != null)
        {
            var user = new UserSettings();
            user.playerName = playerName;
            user.isInitialized = true;
            user.Save(Path.Combine(dir, UserSettings.FILE_NAME));
        }
        return dir;
    }

    /// <summary>Starts the client of that settings folder in this process: the master room, one frame in.</summary>
    public void MasterRoom(string name)
    {
        PlayerLoop.Reset();
        Application.dataPath = Path.Combine(root, name, "host_Data");
        Scenes.Register();
        SceneManager.LoadScene("SALTMasterRoom");
        PlayerLoop.Frame(0.02f);
    }

    /// <summary>Runs frames (sockets are real, so in real time) until the condition holds or the time is up.</summary>
    public static bool FramesUntil(Func<bool> condition, float seconds = 20f)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            PlayerLoop.Frame(0.02f);
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>The host program (`host ARGS`) in a process of its own; its standard output is collected.</summary>
    public static Process Host(StringBuilder output, params string[] args)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "host.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.UseShellExecute = false;
        Process process = Process.Start(start);
        process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    /// <summary>True once something listens on the port (found without connecting to it).</summary>
    public static bool Listening(int port)
    {
        var probe = new TcpListener(IPAddress.Any, port);
        try
        {
            probe.Start();
            return false;
        }
        catch (SocketException)
        {
            return true;
        }
        finally
        {
            probe.Stop();
        }
    }

    // A free port, followed by `following` free ports.
    static int FreePort(int following = 0)
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            bool free = port + following <= IPEndPoint.MaxPort;
            for (int next = port + 1; free && next <= port + following; next++) free = !Listening(next);
            if (free) return port;
        }
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        Application.dataPath = null;
        try { Directory.Delete(root, true); }
        catch (IOException) { }
    }
}
