using System.IO;

/// <summary>
/// The logs of one battle, in the game's folder under the games log folder: the event, debug and
/// networking logs (each one writes nothing when it is not enabled) and the folder of the turn states.
/// </summary>
public class BattleLogs
{
    public string gameDir;
    public string statesDir;
    /// <summary>True for a client's battle, false for the server's.</summary>
    public bool isClient;
    public EventLog eventLog;
    public EventLog debugLog;
    public EventLog networkingLog;

    public static BattleLogs Create(string logRoot, string gameName, bool debugLogEnabled, bool eventLogEnabled,
        bool networkingLogEnabled, bool isClient)
    {
        var logs = new BattleLogs();
        logs.isClient = isClient;
        logs.gameDir = Path.Combine(logRoot, gameName ?? "");
        logs.statesDir = Path.Combine(logs.gameDir, "states");
        Directory.CreateDirectory(logs.statesDir);
        logs.eventLog = new EventLog(eventLogEnabled ? Path.Combine(logs.gameDir, "event.log") : null);
        logs.debugLog = new EventLog(debugLogEnabled ? Path.Combine(logs.gameDir, "debug.log") : null);
        logs.networkingLog = new EventLog(networkingLogEnabled ? Path.Combine(logs.gameDir, "networking.log") : null);
        return logs;
    }

    /// <summary>Writes the state of the turn's start to states/&lt;turn&gt;.xml, or, when that turn was
    /// written before (a replay after a rollback), to the next free "&lt;turn&gt; rollback &lt;n&gt;.xml".</summary>
    public void SaveState(BattleSerializable state, int turn)
    {
        string path = Path.Combine(statesDir, turn + ".xml");
        for (int n = 1; File.Exists(path); n++)
        {
            path = Path.Combine(statesDir, turn + " rollback " + n + ".xml");
        }
        state.Save(path);
    }
}
