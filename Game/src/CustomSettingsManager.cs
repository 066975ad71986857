using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The create-game panel (on ".../game lobby panel/CreateGameCanvas"): its fields show the settings of
/// the game being created or edited and make new ones, and its map list gives the chosen map. isEditing
/// is true while the host edits the running lobby's settings.
/// </summary>
public class CustomSettingsManager : MonoBehaviour
{
    public bool isEditing;
    /// <summary>The chosen map; the default map until another is chosen.</summary>
    public HexCellDataList mapData;
    /// <summary>The settings last shown in the panel: the fields' values and the rest of the rules.</summary>
    public GameSettings shownSettings;

    // The panel's controls.
    public InputField gameNameField;
    public InputField passwordField;
    public InputField teamsField;
    public InputField playersField;
    public InputField unitsPerPlayerField;
    public InputField gameSpeedField;
    public Toggle classUniqueToggle;
    public Toggle archetypeUniqueToggle;
    public Toggle fogOfWarToggle;
    /// <summary>"Base rules", then the custom rules of the library.</summary>
    public Dropdown rulesDropdown;
    /// <summary>"Default map", then the maps of the Maps folder.</summary>
    public Dropdown mapDropdown;

    List<GameTypePackage> rules = new List<GameTypePackage>();
    List<string> maps = new List<string>();

    void Awake()
    {
        if (mapData == null)
        {
            mapData = new HexCellDataList().Load();
        }
    }

    /// <summary>The panel opens on the default game settings.</summary>
    void Start()
    {
        if (shownSettings == null)
        {
            LoadSettings(MasterSettings.instance.gameSettings);
        }
    }

    /// <summary>Shows these settings in the panel, with the rules and maps there are now.</summary>
    public void LoadSettings(GameSettings gameSettings)
    {
        shownSettings = gameSettings;
        gameNameField.text = gameSettings.gameName;
        passwordField.text = gameSettings.gamePassword;
        teamsField.text = gameSettings.teams.ToString();
        playersField.text = gameSettings.players.ToString();
        unitsPerPlayerField.text = gameSettings.unitsPerPlayer.ToString();
        gameSpeedField.text = gameSettings.gameSpeed.ToString(CultureInfo.InvariantCulture);
        classUniqueToggle.isOn = gameSettings.classUnique;
        archetypeUniqueToggle.isOn = gameSettings.archetypeUnique;
        fogOfWarToggle.isOn = gameSettings.fogOfWar;

        rules = GameTypeLibrary.All();
        var names = new List<string> { "Base rules" };
        rules.ForEach(package => names.Add(package.name));
        rulesDropdown.ClearOptions();
        rulesDropdown.AddOptions(names);
        rulesDropdown.value = rules.FindIndex(package => package.Hash() == gameSettings.gameTypeHash) + 1;

        int chosenMap = mapDropdown.value;
        maps = MapLibrary.Files();
        names = new List<string> { "Default map" };
        maps.ForEach(file => names.Add(Path.GetFileNameWithoutExtension(file)));
        mapDropdown.ClearOptions();
        mapDropdown.AddOptions(names);
        mapDropdown.value = chosenMap;
    }

    /// <summary>New settings from the panel: the shown settings (or the default game settings) with the
    /// fields' values and the chosen rules; the chosen map becomes mapData. A number that doesn't parse
    /// is 0, which the server's validation refuses.</summary>
    public GameSettings getFreshGameSettings()
    {
        GameSettings source = shownSettings != null ? shownSettings : MasterSettings.instance.gameSettings;
        GameSettings gameSettings = (GameSettings)source.CreateCopy();
        gameSettings.gameName = gameNameField.text;
        gameSettings.gamePassword = passwordField.text;
        int.TryParse(teamsField.text, out gameSettings.teams);
        int.TryParse(playersField.text, out gameSettings.players);
        int.TryParse(unitsPerPlayerField.text, out gameSettings.unitsPerPlayer);
        float.TryParse(gameSpeedField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out gameSettings.gameSpeed);
        gameSettings.classUnique = classUniqueToggle.isOn;
        gameSettings.archetypeUnique = archetypeUniqueToggle.isOn;
        gameSettings.fogOfWar = fogOfWarToggle.isOn;

        GameTypePackage package = rulesDropdown.value > 0 ? rules[rulesDropdown.value - 1] : null;
        gameSettings.gameTypeHash = package != null ? package.Hash() : "";
        gameSettings.gameTypeName = package != null ? package.name : "";

        mapData = mapDropdown.value > 0 ? new HexCellDataList().Load(maps[mapDropdown.value - 1]) : new HexCellDataList().Load();
        return gameSettings;
    }

    /// <summary>The panel's OK button: creates the game, or applies the settings to the lobby being
    /// edited.</summary>
    public void ButtonDone()
    {
        GameObject clients = GameObject.Find("Clients");
        if (isEditing)
        {
            clients.GetComponent<TyrantGameAndLobbyClient>().ApplyNewSettingsButton();
        }
        else
        {
            clients.GetComponent<TyrantMatchMakingClient>().RequestGame();
        }
    }

    /// <summary>The panel's "Play vs. the AI" button: an offline game with the panel's settings and map.</summary>
    public void ButtonPlayOffline()
    {
        GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>().StartOffline(getFreshGameSettings(), mapData);
    }
}
