// The example host: does Unity's part for this game. It registers the scenes and prefabs that the code loads
// by name, starts the program named by the first argument, runs the player loop and, for the client, reads
// typed commands (standard input, or --script FILE) between frames.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : "client";
        Scenes.Register();
        switch (mode)
        {
            case "client":
                SceneManager.LoadScene("SALTMasterRoom");
                var commands = new Commands(Lines(args));
                PlayerLoop.Run(commands.BetweenFrames);
                break;
            case "server":
                SceneManager.LoadScene("Server");
                PlayerLoop.Run();
                break;
            case "lobby-server":
                SceneManager.LoadScene("LobbyServer");
                PlayerLoop.Run();
                break;
            default:
                Console.Error.WriteLine("usage: host client|server|lobby-server [--script FILE] [-settingsDir DIR] [-logFile FILE]");
                return 2;
        }
        return PlayerLoop.ExitCode;
    }

    // The command lines, read on their own thread so that frames go on while nothing is typed; null ends them.
    static BlockingCollection<string> Lines(string[] args)
    {
        int i = Array.IndexOf(args, "--script");
        TextReader reader = i >= 0 && i + 1 < args.Length ? new StreamReader(args[i + 1]) : Console.In;
        var lines = new BlockingCollection<string>();
        var thread = new Thread(() =>
        {
            string line;
            while ((line = reader.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        });
        thread.IsBackground = true;
        thread.Start();
        return lines;
    }
}
