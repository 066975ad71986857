using UnityEngine;

/// <summary>
/// The servers' settings, on the "Settings" object of a server process: the server and bad-word
/// settings, read from the settings folder on Awake (a missing file gives the defaults).
/// </summary>
public class MasterServerSettings : MonoBehaviour
{
    public ServerSettings serverSettings;
    public BadWordsSettings badWordsSettings;

    void Awake()
    {
        LoadSettings();
    }

    public void LoadSettings()
    {
        string folder = DirectoryConstants.PUBLIC_SETTINGS_FULL_PATH;
        serverSettings = MasterSettings.LoadOrDefault(new ServerSettings(), folder + ServerSettings.FILE_NAME);
        badWordsSettings = MasterSettings.LoadOrDefault(new BadWordsSettings(), folder + BadWordsSettings.FILE_NAME);
    }
}
