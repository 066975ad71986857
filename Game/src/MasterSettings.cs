using System.IO;
using UnityEngine;

/// <summary>
/// The client's settings, on the "Settings" object: the user, internal, client and bad-word settings,
/// the default game settings and the base content's meta tables, read from the settings folder on
/// Awake. `instance` is the live one. A second MasterSettings (a scene that brings its own "Settings")
/// takes over the settings objects of the live one, so what was set at run time carries on.
/// </summary>
public class MasterSettings : MonoBehaviour
{
    public static MasterSettings instance;

    public UserSettings userSettings;
    public InternalSettings internalSettings;
    public ClientSettings clientSettings;
    public GameSettings gameSettings;
    public BadWordsSettings badWordsSettings;

    void Awake()
    {
        MasterSettings live = instance;
        instance = this;
        if (live != null && live != this && live.userSettings != null)
        {
            userSettings = live.userSettings;
            internalSettings = live.internalSettings;
            clientSettings = live.clientSettings;
            gameSettings = live.gameSettings;
            badWordsSettings = live.badWordsSettings;
            return;
        }
        LoadSettings();
    }

    /// <summary>Reads every settings file of the settings folder; a missing file gives the defaults.
    /// The meta tables come from the base content folder.</summary>
    public void LoadSettings()
    {
        string folder = DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH;
        userSettings = LoadOrDefault(new UserSettings(), folder + UserSettings.FILE_NAME);
        userSettings.path = folder + UserSettings.FILE_NAME;
        internalSettings = LoadOrDefault(new InternalSettings(), folder + InternalSettings.FILE_NAME);
        clientSettings = LoadOrDefault(new ClientSettings(), folder + ClientSettings.FILE_NAME);
        badWordsSettings = LoadOrDefault(new BadWordsSettings(), folder + BadWordsSettings.FILE_NAME);
        LoadContent(ContentSource.Base.folder);
        gameSettings = LoadOrDefault(new GameSettings(), folder + GameSettings.FILE_NAME);
    }

    /// <summary>Reads the meta tables of a content folder into their instances.</summary>
    public static void LoadContent(string contentFolder)
    {
        JobsMeta.instance = LoadOrDefault(new JobsMeta(), Path.Combine(contentFolder, "Jobs.xml"));
        TeamsMeta.instance = LoadOrDefault(new TeamsMeta(), Path.Combine(contentFolder, "Teams.xml"));
        AbilitiesMeta.instance = LoadOrDefault(new AbilitiesMeta(), Path.Combine(contentFolder, "Abilities.xml"));
        PassivesMeta.instance = LoadOrDefault(new PassivesMeta(), Path.Combine(contentFolder, "Passives.xml"));
        EffectsMeta.instance = LoadOrDefault(new EffectsMeta(), Path.Combine(contentFolder, "Effects.xml"));
    }

    /// <summary>The file's settings, or the given defaults when the file is missing.</summary>
    public static T LoadOrDefault<T>(T defaults, string path) where T : TyrantSerializable
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("No settings file " + path + "; using the defaults.");
            return defaults;
        }
        return defaults.Load(path);
    }

    /// <summary>The settings the battle simulation runs with.</summary>
    public SimulationSettings GetSimulationSettings()
    {
        var simulationSettings = new SimulationSettings();
        simulationSettings.minimumTurnLength = internalSettings.minimumTurnLength;
        return simulationSettings;
    }

    /// <summary>The shortest time a turn takes, in milliseconds, at the game's speed:
    /// internalSettings.minimumTurnLength at gameSpeed 5, shorter when faster.</summary>
    public float deriveMinimumTurnLength()
    {
        return internalSettings.minimumTurnLength * 5f / gameSettings.gameSpeed;
    }
}
