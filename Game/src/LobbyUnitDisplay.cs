using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One unit of a player in the lobby (the LobbyUnit prefab): shows its job and gender.
/// </summary>
public class LobbyUnitDisplay : MonoBehaviour
{
    public LobbyUnit lobbyUnit;
    public Text label;

    public void Refresh()
    {
        if (lobbyUnit == null || label == null)
        {
            return;
        }
        label.text = lobbyUnit.job + " (" + lobbyUnit.gender + ")";
    }
}
