using UnityEngine;

/// <summary>
/// The create-game panel (on ".../game lobby panel/CreateGameCanvas"): it holds the settings and the
/// map of the game being created or edited. isEditing is true while the host edits the running
/// lobby's settings.
/// </summary>
public class CustomSettingsManager : MonoBehaviour
{
    public bool isEditing;
    /// <summary>The chosen map; the default map until another is chosen.</summary>
    public HexCellDataList mapData;
    /// <summary>The settings shown in the panel; null until LoadSettings (the defaults are then
    /// shown).</summary>
    public GameSettings shownSettings;

    void Awake()
    {
        if (mapData == null)
        {
            mapData = new HexCellDataList().Load();
        }
    }

    /// <summary>Shows these settings in the panel.</summary>
    public void LoadSettings(GameSettings gameSettings)
    {
        shownSettings = gameSettings;
    }

    /// <summary>New settings from the panel: a copy of the shown settings, or of the default game
    /// settings when none were loaded.</summary>
    public GameSettings getFreshGameSettings()
    {
        GameSettings source = shownSettings != null ? shownSettings : MasterSettings.instance.gameSettings;
        return (GameSettings)source.CreateCopy();
    }
}
