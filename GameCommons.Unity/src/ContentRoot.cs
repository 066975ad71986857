using System;
using System.IO;

namespace GameCommons.CustomContent
{
    /// <summary>Where custom content lives: the game folder's own folder when it can be written,
    /// else a copy under the persistent data path.</summary>
    public static class ContentRoot
    {
        /// <summary>The game folder's `folderName` folder if it can be created and written to;
        /// otherwise `persistentDataPath/folderName`, with fellBack set.</summary>
        public static string Custom(string gameFolder, string persistentDataPath, string folderName,
            out bool fellBack)
        {
            string own = Path.Combine(gameFolder, folderName);
            if (Writable(own))
            {
                fellBack = false;
                return own;
            }
            fellBack = true;
            string copy = Path.Combine(persistentDataPath, folderName);
            Directory.CreateDirectory(copy);
            return copy;
        }

        /// <summary>A file:// URI of the folder's full path.</summary>
        public static string FolderUri(string folder)
        {
            return new Uri(Path.GetFullPath(folder)).AbsoluteUri;
        }

        // Probes by making the folder and writing and deleting a file in it.
        static bool Writable(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                string probe = Path.Combine(folder, ".write-probe-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (NotSupportedException) { return false; }
            catch (ArgumentException) { return false; }
        }
    }
}
