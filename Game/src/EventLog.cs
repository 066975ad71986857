using System;
using System.IO;

/// <summary>
/// A text log file: each Log call appends one line. A log made without a file name (a disabled log)
/// takes the lines and writes nothing.
/// </summary>
public class EventLog
{
    public readonly string fileName;
    readonly object sync = new object();

    public EventLog(string fileName)
    {
        this.fileName = fileName;
        if (!string.IsNullOrEmpty(fileName))
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>A log that writes nothing.</summary>
    public static EventLog Disabled()
    {
        return new EventLog(null);
    }

    public bool Enabled
    {
        get { return !string.IsNullOrEmpty(fileName); }
    }

    public void Log(string text)
    {
        if (!Enabled)
        {
            return;
        }
        lock (sync)
        {
            File.AppendAllText(fileName, text + Environment.NewLine);
        }
    }
}
