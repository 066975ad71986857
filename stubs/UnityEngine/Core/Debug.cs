// Stand-in for Unity's Debug: messages go to standard output and to Application.consoleLogPath.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object s_Lock = new object();
        private static StreamWriter s_File;
        private static string s_FilePath;

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        /// <summary>
        /// The context argument is ignored here, as it is in the overloads below; in Unity it links
        /// the message to that object in the editor console.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        private static void Write(LogType type, string text, string stackTrace)
        {
            string line = type == LogType.Warning ? "Warning: " + text
                : type == LogType.Error ? "Error: " + text
                : text;
            if (!string.IsNullOrEmpty(stackTrace)) line += Environment.NewLine + stackTrace;
            lock (s_Lock)
            {
                Console.Out.WriteLine(line);
                WriteFile(line);
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }

        // The file is started afresh the first time a path is used, as Unity does with its log.
        private static void WriteFile(string line)
        {
            string path = Application.consoleLogPath;
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                if (path != s_FilePath)
                {
                    s_File?.Dispose();
                    s_File = null;
                    s_FilePath = path;
                    string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    s_File = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
                }
                s_File?.WriteLine(line);
            }
            catch (IOException e)
            {
                Console.Out.WriteLine("Log file " + path + " can't be written: " + e.Message);
                s_File = null;
            }
            catch (UnauthorizedAccessException e)
            {
                Console.Out.WriteLine("Log file " + path + " can't be written: " + e.Message);
                s_File = null;
            }
        }
    }
}
