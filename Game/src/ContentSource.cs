using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A folder of game content (meta tables and ability scripts). Its hash tells whether two programs
/// run the same content: it covers every file's path relative to the folder and its bytes.
/// </summary>
public class ContentSource
{
    public const string BASE_FOLDER_NAME = "Content";

    static ContentSource baseSource;

    /// <summary>The base content: the Content folder in the settings folder (taken again when the
    /// settings folder changes, as between the tests' games).</summary>
    public static ContentSource Base
    {
        get
        {
            string folder = DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH + BASE_FOLDER_NAME;
            if (baseSource == null || baseSource.folder != folder)
            {
                baseSource = new ContentSource(folder);
            }
            return baseSource;
        }
    }

    public readonly string folder;
    string hash;

    public ContentSource(string folder)
    {
        this.folder = folder;
    }

    /// <summary>Hex SHA-256 of the content, computed once; a missing folder hashes as empty.</summary>
    public string Hash
    {
        get
        {
            if (hash == null)
            {
                hash = ComputeHash();
            }
            return hash;
        }
    }

    string ComputeHash()
    {
        using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
        {
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                string[] names = new string[files.Length];
                for (int i = 0; i < files.Length; i++)
                {
                    names[i] = Path.GetRelativePath(folder, files[i]).Replace('\\', '/');
                }
                Array.Sort(names, files, StringComparer.Ordinal);
                for (int i = 0; i < files.Length; i++)
                {
                    byte[] content = File.ReadAllBytes(files[i]);
                    sha.AppendData(Encoding.UTF8.GetBytes(names[i] + "\n" + content.Length + "\n"));
                    sha.AppendData(content);
                }
            }
            return Convert.ToHexString(sha.GetHashAndReset()).ToLowerInvariant();
        }
    }
}
