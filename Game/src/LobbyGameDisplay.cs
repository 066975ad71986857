using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the join-game list (the root of "Prefab/CustomGameView"): the game's name, host,
/// players and whether it has a password. Selecting the row fills the join panel's name field.
/// </summary>
public class LobbyGameDisplay : MonoBehaviour
{
    public LobbyGame lobbyGame;
    public Text gameNameText;
    public Text hostNameText;
    public Text playersText;
    public Text passwordText;
    /// <summary>Shown while the row is selected.</summary>
    public GameObject selectedHighlight;
    public bool selected;

    /// <summary>A new row is drawn once its game is set.</summary>
    void Start()
    {
        Refresh();
    }

    /// <summary>Draws the row from lobbyGame. The list masks a set password as "true".</summary>
    public void Refresh()
    {
        if (lobbyGame == null)
        {
            return;
        }
        GameSettings gs = lobbyGame.gs;
        if (gameNameText != null)
        {
            gameNameText.text = gs != null ? gs.gameName : "";
        }
        if (hostNameText != null)
        {
            hostNameText.text = lobbyGame.hostName;
        }
        if (playersText != null)
        {
            playersText.text = gs != null ? lobbyGame.numPlayers + "/" + gs.players : lobbyGame.numPlayers.ToString();
        }
        if (passwordText != null)
        {
            passwordText.text = gs != null && !string.IsNullOrEmpty(gs.gamePassword) ? "password" : "";
        }
    }

    public void SetSelected(bool isSelected)
    {
        selected = isSelected;
        if (selectedHighlight != null)
        {
            selectedHighlight.SetActive(isSelected);
        }
    }

    /// <summary>The row's click: it becomes the matchmaking client's selected game, and its name goes
    /// into the join field.</summary>
    public void Select()
    {
        TyrantMatchMakingClient client = GameObject.Find("Clients").GetComponent<TyrantMatchMakingClient>();
        if (client.selectedLobbyGame != null && client.selectedLobbyGame != this)
        {
            client.selectedLobbyGame.SetSelected(false);
        }
        client.selectedLobbyGame = this;
        client.selectedPort = lobbyGame != null ? lobbyGame.port : 0;
        SetSelected(true);
        if (client.joinGameName != null && lobbyGame != null && lobbyGame.gs != null)
        {
            client.joinGameName.text = lobbyGame.gs.gameName;
        }
    }
}
