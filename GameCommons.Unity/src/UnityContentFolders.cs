using System.IO;
using UnityEngine;
using GameCommons.CustomContent;

namespace GameCommons.Unity
{
    /// <summary>Where a Unity game keeps the folder for its custom content.</summary>
    public static class UnityContentFolders
    {
        /// <summary>The folder that holds the game. On macOS the bundle's Contents
        /// folder sits inside the .app, so the game lives one level up.</summary>
        public static string GameFolder()
        {
            // Application.dataPath is the game's Data folder (on macOS, the bundle's Contents
            // folder), so its parent is the folder beside it.
            string gameFolder = Path.GetDirectoryName(Path.GetFullPath(Application.dataPath));
            if (Application.platform == RuntimePlatform.OSXPlayer)
                gameFolder = Path.GetDirectoryName(gameFolder);
            return gameFolder;
        }

        /// <summary>The Custom folder. When the game's own one can't be written (the
        /// game is installed somewhere protected), the copy under the persistent data
        /// path is used instead - see <see cref="ContentRoot"/> for the fallback rule.</summary>
        public static string Root(string folderName = "Custom",
            string gameFolder = null)
        {
            bool fellBack;
            string root = ContentRoot.Custom(
                gameFolder ?? GameFolder(),
                Application.persistentDataPath, folderName, out fellBack);
            // The log names the game folder's own path, not root, since root is then the
            // persistent-data copy.
            if (fellBack)
                Debug.LogWarning("[Custom] " + Path.Combine(gameFolder ?? GameFolder(),
                    folderName) + " can't be written: custom content is kept in " + root + ".");
            return root;
        }

        /// <summary>Creates `folder`, then opens it in the file manager.</summary>
        public static void Open(string folder)
        {
            // A failed create only logs, so OpenURL is still tried; the file manager may then
            // report the missing folder.
            try { Directory.CreateDirectory(folder); }
            catch (System.Exception e) { Debug.LogWarning("[Custom] couldn't make " + folder + ": " + e.Message); }
            // OpenURL takes a URI, so the plain path is turned into one first.
            Application.OpenURL(ContentRoot.FolderUri(folder));
        }
    }
}
