using System.Collections.Generic;
using System.IO;

/// <summary>
/// The custom rules this program knows, by hash. Packages are kept in memory; with UseDisk (players)
/// they are also saved to and found in the Download folder of the custom content folder. Servers keep
/// them in memory only.
/// </summary>
public static class GameTypeLibrary
{
    public static bool UseDisk = true;

    static readonly Dictionary<string, GameTypePackage> packages = new Dictionary<string, GameTypePackage>();

    /// <summary>The custom content folder.</summary>
    public static string CustomFolder
    {
        get { return GameCommons.Unity.UnityContentFolders.Root(); }
    }

    /// <summary>Where downloaded rules are saved.</summary>
    public static string DownloadFolder
    {
        get { return Path.Combine(CustomFolder, "Download"); }
    }

    public static void MakeFolders()
    {
        if (UseDisk)
        {
            Directory.CreateDirectory(DownloadFolder);
        }
    }

    /// <summary>Stores the package under its hash (and saves it when asked and UseDisk); returns the
    /// hash.</summary>
    public static string Add(GameTypePackage package, bool alsoSave)
    {
        string hash = package.Hash();
        packages[hash] = package;
        if (alsoSave && UseDisk)
        {
            package.Save(Path.Combine(DownloadFolder, hash + ".xml"));
        }
        return hash;
    }

    /// <summary>The package with that hash, or null.</summary>
    public static GameTypePackage Find(string hash)
    {
        if (string.IsNullOrEmpty(hash))
        {
            return null;
        }
        GameTypePackage package;
        if (packages.TryGetValue(hash, out package))
        {
            return package;
        }
        if (UseDisk && IsHex(hash))
        {
            string path = Path.Combine(DownloadFolder, hash + ".xml");
            if (File.Exists(path))
            {
                package = new GameTypePackage().Load(path);
                if (package.Hash() == hash)
                {
                    packages[hash] = package;
                    return package;
                }
            }
        }
        return null;
    }

    /// <summary>Every package of the library, by name: those in memory and, with UseDisk, every package
    /// file in the Download folder, whatever its file name.</summary>
    public static List<GameTypePackage> All()
    {
        if (UseDisk && Directory.Exists(DownloadFolder))
        {
            foreach (string file in Directory.GetFiles(DownloadFolder, "*.xml"))
            {
                GameTypePackage package = new GameTypePackage().Load(file);
                packages[package.Hash()] = package;
            }
        }
        var all = new List<GameTypePackage>(packages.Values);
        all.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return all;
    }

    static bool IsHex(string text)
    {
        foreach (char c in text)
        {
            if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')))
            {
                return false;
            }
        }
        return true;
    }
}
