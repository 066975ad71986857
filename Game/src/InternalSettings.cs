using System;
using System.Xml.Serialization;

/// <summary>
/// Settings the player does not edit: display tuning, where logs are fetched for replay, and (set at
/// run time, not saved) what the game runner replays.
/// </summary>
[Serializable]
public class InternalSettings : TyrantSerializable
{
    public const string FILE_NAME = "InternalSettings.xml";

    /// <summary>Relative folder the game runner downloads logs into.</summary>
    public string gameEventLoaderDir = "game_event_loader";
    /// <summary>What follows the matchmaking host in the URL of the log listing: an optional ":port",
    /// then the path, ending in "/".</summary>
    public string hostLogLocation = "/logs/";
    /// <summary>UI things hide while the camera turns for more than this many frames.</summary>
    public float turnOffUIFrames = 3;
    public float addedJumpHeight = 1f;
    public float healthbarAlpha = 1f;
    public float combatNumberAlpha = 1f;
    public int numberOfVisibleEffects = 6;
    public float visibleEffectsArc = 180f;
    public float visibleEffectsDistanceFromCenter = 1f;
    public float visibleEffectScale = 1f;
    /// <summary>The shortest time a turn takes, in milliseconds, at gameSpeed 5.</summary>
    public float minimumTurnLength = 900f;

    [XmlIgnore]
    public int trTurnStart;
    [XmlIgnore]
    public string trGameName;
    [XmlIgnore]
    public string trPlayerName;
}
