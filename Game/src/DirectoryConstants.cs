using System;
using System.IO;

/// <summary>
/// Where the game's files are. The game folder is the one that holds the program's data folder.
/// </summary>
public static class DirectoryConstants
{
    /// <summary>The settings folder, with a trailing separator: the `-settingsDir` argument if given,
    /// else the Settings folder in the game folder.</summary>
    public static string PUBLIC_SETTINGS_FULL_PATH
    {
        get
        {
            string folder = ArgumentValue("-settingsDir");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(GameCommons.Unity.UnityContentFolders.GameFolder(), "Settings");
            }
            folder = Path.GetFullPath(folder);
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>The folder of the game logs, one folder per game inside; no trailing separator.</summary>
    public static string GAMES_LOG_PATH
    {
        get { return Path.Combine(GameCommons.Unity.UnityContentFolders.GameFolder(), "GameLogs"); }
    }

    /// <summary>The tile look file, in the settings folder.</summary>
    public static string TILE_LOOK_PATH
    {
        get { return PUBLIC_SETTINGS_FULL_PATH + "TileLook.xml"; }
    }

    /// <summary>The value after `name` on the command line, or null.</summary>
    static string ArgumentValue(string name)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == name)
            {
                return args[i + 1];
            }
        }
        return null;
    }
}
