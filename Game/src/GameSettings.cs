using System;
using System.Xml.Serialization;

/// <summary>
/// The rules of one game as the lobby sets them. The meta tables (jobs, abilities, effects) are not
/// sent: Refreshmaps takes them from the content the game uses, on every load.
/// </summary>
[Serializable]
public class GameSettings : TyrantSerializable
{
    public const string FILE_NAME = "GameSettings.xml";

    public string gameName;
    /// <summary>Empty for a game anyone may join.</summary>
    public string gamePassword;
    /// <summary>Playable teams activated when the lobby opens.</summary>
    public int teams = 2;
    /// <summary>Players the lobby takes, spectators and bots included.</summary>
    public int players = 8;
    public int unitsPerPlayer = 2;
    /// <summary>Width and length of the map in tiles.</summary>
    public int mapSize = 10;
    /// <summary>No two units of a team share a job.</summary>
    public bool classUnique;
    /// <summary>No two units of a team share an archetype.</summary>
    public bool archetypeUnique;
    public bool fogOfWar;
    /// <summary>5 is normal speed; 10 plays twice as fast.</summary>
    public float gameSpeed = 5f;
    public float healthDrainPerSecondMultiplier = 1f;
    public float initialHealthDrainHitMultiplier = 1f;
    public float healthDrainPerSecondIncreaseMultiplier = 1f;
    /// <summary>The game's logs are zipped (and uploaded) when it ends.</summary>
    public bool captureGameLogs;
    /// <summary>The hash of the custom rules; empty for the base rules.</summary>
    public string gameTypeHash;
    public string gameTypeName;
    /// <summary>The hash of the server's base content, stamped by the server.</summary>
    public string baseContentHash;

    [XmlIgnore]
    public JobsMeta jobsMeta;
    [XmlIgnore]
    public AbilitiesMeta abilitiesMeta;
    [XmlIgnore]
    public EffectsMeta effectsMeta;

    public GameSettings()
    {
        Refreshmaps();
    }

    public override void PostLoadInit()
    {
        base.PostLoadInit();
        Refreshmaps();
    }

    /// <summary>The game names custom rules that are not in the library.</summary>
    public bool ContentMissing
    {
        get { return !string.IsNullOrEmpty(gameTypeHash) && GameTypeLibrary.Find(gameTypeHash) == null; }
    }

    /// <summary>The server stamped base content other than this program's.</summary>
    public bool BaseContentDiffers
    {
        get { return !string.IsNullOrEmpty(baseContentHash) && baseContentHash != ContentSource.Base.Hash; }
    }

    /// <summary>Takes the meta tables again from the content the game uses.</summary>
    public void ReloadContent()
    {
        Refreshmaps();
    }

    /// <summary>Points the meta tables at the content the game uses: the base content's tables.</summary>
    public void Refreshmaps()
    {
        jobsMeta = JobsMeta.instance;
        abilitiesMeta = AbilitiesMeta.instance;
        effectsMeta = EffectsMeta.instance;
    }

    /// <summary>False when a value is out of the limits of SettingsConstants; else the meta tables
    /// are refreshed and the result is true.</summary>
    public bool ValidateAgainstSettingsConstantsAndRefresh()
    {
        if (teams < 1 || teams > SettingsConstants.MAX_TEAMS
            || players < 1 || players > SettingsConstants.MAX_PLAYERS
            || unitsPerPlayer < 1 || unitsPerPlayer > SettingsConstants.MAX_UNITS_PER_PLAYER
            || mapSize < 1 || mapSize > SettingsConstants.MAX_MAP_SIZE
            || !(gameSpeed >= SettingsConstants.MIN_GAME_SPEED && gameSpeed <= SettingsConstants.MAX_GAME_SPEED)
            || !(healthDrainPerSecondMultiplier >= 0f)
            || !(initialHealthDrainHitMultiplier >= 0f)
            || !(healthDrainPerSecondIncreaseMultiplier >= 0f))
        {
            return false;
        }
        Refreshmaps();
        return true;
    }
}
