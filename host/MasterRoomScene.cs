// The master room (SALTMasterRoom), where the client starts: the objects, paths and components that
// MainLobbyManager, the three clients and TextValidator look up, with the inspector values and button handlers
// the scene would have.
using UnityEngine;

public static class MasterRoomScene
{
    public static void Build()
    {
        new GameObject("Settings").AddComponent<MasterSettings>();
        GameObject clients = new GameObject("Clients");
        clients.AddComponent<TyrantChatClient>();
        TyrantMatchMakingClient matchMaking = clients.AddComponent<TyrantMatchMakingClient>();
        clients.AddComponent<TyrantGameAndLobbyClient>();
        MainLobbyManager lobby = new GameObject("MainLobbyManager").AddComponent<MainLobbyManager>();

        Transform mainPanel = SceneUI.Node(SceneUI.Canvas(null, "main canvas").transform, "main panel").transform;
        BuildLeftPanel(SceneUI.Node(mainPanel, "left panel").transform, lobby);
        BuildRightPanel(SceneUI.Node(mainPanel, "right panel").transform, lobby, matchMaking);
        BuildPopups(SceneUI.Node(null, "popup holder").transform, lobby);
    }

    // Chat (the channels' tabs and panels are made by the lobby) and the player's buttons.
    static void BuildLeftPanel(Transform left, MainLobbyManager lobby)
    {
        SceneUI.Node(left, "channel panel");
        Transform chat = SceneUI.Node(left, "chat panel").transform;
        SceneUI.Field(chat, "chat input field");
        SceneUI.Button(chat, "send button", "Send", lobby.SendButton);

        Transform buttons = SceneUI.Node(left, "left button panel").transform;
        SceneUI.Text(buttons, "player name text", "");
        SceneUI.Text(buttons, "version text", "");
        SceneUI.Button(buttons, "options button", "Options", lobby.ButtonOptions);
        SceneUI.Button(buttons, "exit button", "Exit", lobby.ExitButton);
    }

    // The game buttons and the game lobby's panels, each a menu in its own canvas.
    static void BuildRightPanel(Transform right, MainLobbyManager lobby, TyrantMatchMakingClient matchMaking)
    {
        Transform buttons = SceneUI.Node(right, "right button panel").transform;
        SceneUI.Button(buttons, "create custom button", "Create game", lobby.ButtonCreateCustomGame);
        SceneUI.Button(buttons, "join custom button", "Join game", lobby.ButtonShowJoinCustomGameCanvas);
        SceneUI.Button(buttons, "ranked button", "Ranked", null);
        SceneUI.Button(buttons, "quick match button", "Quick match", null);

        Transform games = SceneUI.Node(right, "game lobby panel").transform;
        GameObject create = SceneUI.Menu(games, "CreateGameCanvas", "CreateCustomPanel");
        create.transform.parent.gameObject.AddComponent<CustomSettingsManager>();
        SceneUI.Button(create.transform, "cancel button", "Cancel", lobby.ButtonCancelCustomGamePanel);

        SceneUI.Menu(games, "GameRunnerCanvas", "GameRunnerPanel");
        SceneUI.Menu(games, "PlayerChooseCanvas", "PlayerChoosePanel");
        Transform lobbyPanel = SceneUI.Menu(games, "LobbyCanvas", "LobbyPanel").transform;
        SceneUI.Button(lobbyPanel, "unassigned button", "Unassigned", null);
        SceneUI.Button(lobbyPanel, "spectators button", "Spectators", null);

        Transform join = SceneUI.Menu(games, "JoinCustomGameCanvas", "JoinCustomGamePanel").transform;
        SceneUI.Field(join, "GameNameInputField");
        SceneUI.Field(join, "GamePasswordInputField");
        SceneUI.Button(join, "join button", "Join", matchMaking.ClickJoinGameButton);
        Transform list = SceneUI.Node(SceneUI.Node(join, "GamesPanel").transform, "Game List").transform;
        SceneUI.Node(SceneUI.Node(SceneUI.Node(list, "Scroll View").transform, "Viewport").transform, "Content");
    }

    // The first-run name popup (shown until a name is set), the error, options and waiting popups.
    static void BuildPopups(Transform holder, MainLobbyManager lobby)
    {
        Transform namePanel = SceneUI.Menu(holder, "popup canvas", "popup panel", true).transform;
        SceneUI.Text(namePanel, "prompt text", "Choose your player name:");
        var validator = SceneUI.Text(namePanel, "validation text", "").gameObject.AddComponent<TextValidator>();
        validator.minChars = 3;
        validator.vulgarityCheck = true;
        validator.inputFieldToValidate = SceneUI.Field(namePanel, "name input field");
        validator.validationMessage = validator.GetComponent<UnityEngine.UI.Text>();
        SceneUI.Button(namePanel, "ok button", "OK", lobby.ValidateAndSetName);

        Transform error = SceneUI.Menu(holder, "error canvas", "popup panel").transform;
        SceneUI.Text(error, "error message", "");
        SceneUI.Button(error, "close button", "Close", lobby.ButtonCloseErrorPopup);

        Transform options = SceneUI.Menu(holder, "options canvas", "popup panel").transform;
        SceneUI.Button(options, "close button", "Close", lobby.ButtonCloseOptionsPopup);

        Transform waiting = SceneUI.Menu(holder, "waiting canvas", "popup panel").transform;
        SceneUI.Text(waiting, "waiting text", "Waiting for the server...");
    }
}
