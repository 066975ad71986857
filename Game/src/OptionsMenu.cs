using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options popup of the master room, editing the user settings it is given. Build fills the popup
/// panel with the player's name field (held to the same minimum length as the first-run popup, bad
/// words cleaned) and a toggle for each log and play setting; every change is saved at once. While the
/// menu is open it takes Escape for itself and closes on it (OptionsMenuPanel).
/// </summary>
public static class OptionsMenu
{
    /// <summary>True while the menu wants Escape for itself: while it is open, and in the frame Escape
    /// closed it.</summary>
    public static bool TakesEscape
    {
        get { return lobby != null && (lobby.inOptions || closedByEscapeFrame == Time.frameCount); }
    }

    public static RectTransform panel;
    public static Transform styleTemplate;
    public static UserSettings settings;
    public static MainLobbyManager lobby;
    public static int minNameChars;

    static int closedByEscapeFrame = -1;
    static InputField nameField;
    static Text messageText;

    /// <summary>Takes the popup panel, the panel whose controls give the style, the settings to edit,
    /// the lobby, and the shortest name allowed.</summary>
    public static void Build(RectTransform optionsPanel, Transform createCustomPanelTemplate, UserSettings userSettings,
        MainLobbyManager mainLobby, int minimumNameChars)
    {
        panel = optionsPanel;
        styleTemplate = createCustomPanelTemplate;
        settings = userSettings;
        lobby = mainLobby;
        minNameChars = minimumNameChars;

        AddText(panel, "options title text", "Options");
        nameField = AddControl<InputField>("name input field");
        nameField.textComponent = AddText(nameField.transform, "Text", "");
        nameField.onEndEdit.AddListener(SetName);
        messageText = AddText(panel, "options message text", "");

        AddToggle("debug log toggle", "Debug log", settings.debugLogEnabled, on => settings.debugLogEnabled = on);
        AddToggle("event log toggle", "Event log", settings.eventLogEnabled, on => settings.eventLogEnabled = on);
        AddToggle("networking log toggle", "Networking log", settings.networkingLogEnabled, on => settings.networkingLogEnabled = on);
        AddToggle("auto switch units toggle", "Switch to the next unit after an order", settings.autoSwitchUnits, on => settings.autoSwitchUnits = on);
        AddToggle("center camera toggle", "Center the camera on a switch", settings.centerCameraOnSwitch, on => settings.centerCameraOnSwitch = on);

        panel.gameObject.AddComponent<OptionsMenuPanel>();
    }

    /// <summary>On opening: the name as it is now (the first-run popup sets it after Build).</summary>
    public static void Opened()
    {
        nameField.text = settings.playerName;
        messageText.text = "";
    }

    /// <summary>Escape while the menu is open closes it.</summary>
    public static void CloseByEscape()
    {
        closedByEscapeFrame = Time.frameCount;
        lobby.ButtonCloseOptionsPopup();
    }

    static void SetName(string text)
    {
        if (text.Length < minNameChars)
        {
            messageText.text = "Please enter at least " + minNameChars.ToString() + " characters.";
            nameField.text = settings.playerName;
            return;
        }
        settings.playerName = TextValidator.CleanUpText(text);
        settings.Save();
        nameField.text = settings.playerName;
        lobby.ShowPlayerName();
        messageText.text = "Saved.";
    }

    static void AddToggle(string name, string label, bool isOn, System.Action<bool> set)
    {
        Toggle toggle = AddControl<Toggle>(name);
        Text labelText = AddText(toggle.transform, "Label", "");
        toggle.isOn = isOn;
        ShowToggle(labelText, label, isOn);
        toggle.onValueChanged.AddListener(on =>
        {
            set(on);
            settings.Save();
            ShowToggle(labelText, label, on);
            messageText.text = "Saved.";
        });
    }

    static void ShowToggle(Text labelText, string label, bool on)
    {
        labelText.text = label + ": " + (on ? "on" : "off");
    }

    static T AddControl<T>(string name) where T : Component
    {
        GameObject control = new GameObject(name, typeof(RectTransform));
        control.transform.SetParent(panel, false);
        return control.AddComponent<T>();
    }

    static Text AddText(Transform parent, string name, string text)
    {
        GameObject label = new GameObject(name, typeof(RectTransform));
        label.transform.SetParent(parent, false);
        Text component = label.AddComponent<Text>();
        component.text = text;
        return component;
    }
}
