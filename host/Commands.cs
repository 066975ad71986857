// The host's typed commands: each runs between two frames, and `wait`/`frames` let frames run before the next one.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using UnityEngine;

public class Commands
{
    readonly BlockingCollection<string> lines;
    float waitUntil;
    int framesLeft;

    public Commands(BlockingCollection<string> lines)
    {
        this.lines = lines;
    }

    // Runs the commands that are due; false ends the loop (the input is over).
    public bool BetweenFrames()
    {
        while (framesLeft <= 0 && Time.realtimeSinceStartup >= waitUntil)
        {
            string line;
            if (!lines.TryTake(out line))
            {
                if (lines.IsCompleted) { Application.Quit(); return false; }
                return true;
            }
            Run(line.Trim());
        }
        framesLeft--;
        return true;
    }

    public void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                waitUntil = Time.realtimeSinceStartup + float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "frames":
                framesLeft = int.Parse(rest);
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }
}
