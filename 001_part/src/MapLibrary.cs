using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Maps this player has met: a map received from a game server is kept in the Maps/Received folder
/// of the custom content folder, named by its hash.
/// </summary>
public static class MapLibrary
{
    public static string ReceivedFolder
    {
        get { return Path.Combine(GameTypeLibrary.CustomFolder, "Maps", "Received"); }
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
