using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// The maps of the Maps folder of the custom content folder, which the create-game panel offers; a
/// map received from a game server is kept in its Received folder, named by its hash.
/// </summary>
public static class MapLibrary
{
    /// <summary>The maps a player can choose: the Maps folder of the custom content folder.</summary>
    public static string Folder
    {
        get { return Path.Combine(GameTypeLibrary.CustomFolder, "Maps"); }
    }

    /// <summary>The map files of the Maps folder and its subfolders (received maps too), in path order.</summary>
    public static List<string> Files()
    {
        var files = new List<string>();
        if (Directory.Exists(Folder))
        {
            files.AddRange(Directory.GetFiles(Folder, "*.xml", SearchOption.AllDirectories));
        }
        files.Sort(StringComparer.Ordinal);
        return files;
    }

    public static string ReceivedFolder
    {
        get { return Path.Combine(Folder, "Received"); }
    }

    /// <summary>Saves the map unless it is null or already kept; returns its file, or null.</summary>
    public static string KeepReceived(HexCellDataList map)
    {
        if (map == null)
        {
            return null;
        }
        string hash = Convert.ToHexString(SHA256.HashData(map.ToByteArray())).ToLowerInvariant();
        string path = Path.Combine(ReceivedFolder, hash + ".xml");
        if (!File.Exists(path))
        {
            map.Save(path);
        }
        return path;
    }
}
