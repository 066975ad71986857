using System;
using System.Xml.Serialization;

/// <summary>
/// The player's own settings: name, logs, display and keys. Save writes them back to the file they
/// were loaded from.
/// </summary>
[Serializable]
public class UserSettings : TyrantSerializable
{
    public const string FILE_NAME = "UserSettings.xml";

    public string playerName;
    /// <summary>True once the player has chosen a name.</summary>
    public bool isInitialized;
    public bool debugLogEnabled;
    public bool eventLogEnabled;
    public bool networkingLogEnabled;
    /// <summary>After giving a unit its order, the view moves on to the next unit.</summary>
    public bool autoSwitchUnits = true;
    public bool centerCameraOnSwitch = true;
    /// <summary>Decimal places of the numbers shown in battle.</summary>
    public int combatNumberRoundingPlace;
    public KeyMappings keyMappings = new KeyMappings();

    /// <summary>The file these settings are saved to.</summary>
    [XmlIgnore]
    public string path;

    public override void PostLoadInit()
    {
        base.PostLoadInit();
        if (keyMappings == null)
        {
            keyMappings = new KeyMappings();
        }
    }

    public void Save()
    {
        if (string.IsNullOrEmpty(path))
        {
            path = DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH + FILE_NAME;
        }
        Save(path);
    }
}
