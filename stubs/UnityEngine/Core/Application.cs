// Stand-in for Unity's Application: paths beside the program, the command-line log file, frame rate and Quit.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Every Debug message, as Unity's event of that name (tests can listen).
        public static event LogCallback logMessageReceived;

        private static string s_DataPath, s_PersistentDataPath;

        static Application()
        {
            productName = Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-logFile" && i + 1 < args.Length && args[i + 1] != "-") consoleLogPath = args[i + 1];
                if (args[i] == "-batchmode") isBatchMode = true;
            }
        }

        public static string productName { get; set; }
        public static string companyName { get; set; } = "DefaultCompany";
        public static string version { get; set; } = "1.0";

        // The "<program>_Data" folder beside the program, so its parent is the game folder.
        public static string dataPath
        {
            get { return s_DataPath ?? (s_DataPath = Path.Combine(AppContext.BaseDirectory, productName + "_Data")); }
            set { s_DataPath = value; }
        }

        // A writable folder under the user's home, created on first use.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (string.IsNullOrEmpty(home)) home = Path.GetTempPath();
                    s_PersistentDataPath = Path.Combine(home, ".config", "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        // The log file Debug writes to: the -logFile argument, or none.
        public static string consoleLogPath { get; set; }

        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isBatchMode { get; set; }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        // Runs OnApplicationQuit and OnDisable everywhere at the end of the frame, then the loop ends.
        public static void Quit() { PlayerLoop.RequestQuit(0); }

        public static void Quit(int exitCode) { PlayerLoop.RequestQuit(exitCode); }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
