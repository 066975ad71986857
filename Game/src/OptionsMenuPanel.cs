using UnityEngine;

/// <summary>
/// On the options popup panel: Escape closes the open options menu, which takes Escape for itself
/// while open (the lobby's Escape shortcut then only opens it). The Escape that opened the menu is
/// not taken as a second one. On opening, the menu shows the settings as they are now.
/// </summary>
public class OptionsMenuPanel : MonoBehaviour
{
    bool wasOpen;

    void Update()
    {
        bool open = OptionsMenu.lobby.inOptions;
        if (open && !wasOpen)
        {
            OptionsMenu.Opened();
        }
        if (open && wasOpen && Input.GetKeyDown(KeyCode.Escape))
        {
            OptionsMenu.CloseByEscape();
            open = false;
        }
        wasOpen = open;
    }
}
