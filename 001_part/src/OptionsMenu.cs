using UnityEngine;

/// <summary>
/// The options popup of the master room, editing the user settings it is given.
/// </summary>
public static class OptionsMenu
{
    /// <summary>True while the menu wants Escape for itself (while it waits for a key to bind).</summary>
    public static bool TakesEscape;

    public static RectTransform panel;
    public static Transform styleTemplate;
    public static UserSettings settings;
    public static MainLobbyManager lobby;
    public static int minNameChars;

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
    }
}
