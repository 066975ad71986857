// The lobby prefabs that the game and matchmaking clients load from Resources: a player's row (unassigned or
// spectating, and in a team), a team's flag, a unit, and a game of the join list, with the children and
// components the clients look up.
using UnityEngine;
using UnityEngine.UI;

public static class LobbyPrefabs
{
    public static void Register()
    {
        // An unassigned player or a spectator: the name comes first, the client writes it there.
        GameObject unassigned = SceneUI.Node(null, "UnassignedPlayer");
        SceneUI.Text(unassigned.transform, "name text", "");
        unassigned.AddComponent<UnassignedLobbyPlayer>();
        Resources.Register("Prefab/UnassignedPlayer", unassigned);

        // A player in a team: the name first, the add-unit button, a shade shown while ready and the units;
        // the host's buttons for a bot are pinned to the row.
        GameObject teamPlayer = SceneUI.Node(null, "TeamPlayer");
        SceneUI.Text(teamPlayer.transform, "name text", "");
        teamPlayer.AddComponent<UnassignedLobbyPlayer>();
        SceneUI.Button(teamPlayer.transform, "Add Button", "Add unit", null);
        SceneUI.Text(teamPlayer.transform, "ReadyShade", "READY");
        SceneUI.Node(teamPlayer.transform, "LobbyUnits").AddComponent<VerticalLayoutGroup>();
        Resources.Register("Prefab/TeamPlayer", teamPlayer);

        // A team: its flag (a button to join it), its name, the host's remove button and the players' panel;
        // the host's add-bot button is pinned to the flag.
        GameObject flag = SceneUI.Node(null, "Team Flag");
        SceneUI.Button(flag.transform, "button", "Join", null).gameObject.AddComponent<Image>();
        Text teamName = SceneUI.Text(flag.transform, "team name", "");
        SceneUI.Button(flag.transform, "remove button", "Remove team", null);
        SceneUI.Node(flag.transform, "Panel").AddComponent<LobbyPlayerContainer>().label = teamName;
        Resources.Register("Prefab/Team Flag", flag);

        // A unit: its job and gender, and the buttons to edit and delete it.
        GameObject unit = SceneUI.Node(null, "LobbyUnit");
        LobbyUnitDisplay unitDisplay = unit.AddComponent<LobbyUnitDisplay>();
        unitDisplay.label = SceneUI.Text(unit.transform, "label", "");
        SceneUI.Button(unit.transform, "Edit", "Edit", null);
        SceneUI.Button(unit.transform, "Delete", "Delete", null);
        Resources.Register("Prefab/LobbyUnit", unit);

        // A game of the join list (named by its port): a click selects it.
        GameObject game = SceneUI.Node(null, "CustomGameView");
        LobbyGameDisplay gameDisplay = game.AddComponent<LobbyGameDisplay>();
        game.AddComponent<Button>().onClick.AddPersistentListener(gameDisplay.Select);
        gameDisplay.gameNameText = SceneUI.Text(game.transform, "name text", "");
        gameDisplay.hostNameText = SceneUI.Text(game.transform, "host text", "");
        gameDisplay.playersText = SceneUI.Text(game.transform, "players text", "");
        gameDisplay.passwordText = SceneUI.Text(game.transform, "password text", "");
        gameDisplay.selectedHighlight = SceneUI.Text(game.transform, "selected text", "selected").gameObject;
        gameDisplay.selectedHighlight.SetActive(false);
        Resources.Register("Prefab/CustomGameView", game);
    }
}
