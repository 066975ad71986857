// The master room (SALTMasterRoom), where the client starts: the objects, paths and components that
// MainLobbyManager, the three clients and TextValidator look up, with the inspector values and button handlers
// the scene would have.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build makes the roots "Settings", "Clients", "MainLobbyManager", "main canvas" and "popup
/// holder". The components are created before any panel, because the buttons are wired straight to
/// their handlers.
/// </summary>
public static class MasterRoomScene
{
    public static void Build()
    {
        // Both are kept into the battle, whose BattleInit runs on the game client.
        new GameObject("Settings", typeof(PersistentData)).AddComponent<MasterSettings>();
        // All three clients share the one "Clients" object, which is marked with PersistentData
        // just as "Settings" is.
        GameObject clients = new GameObject("Clients", typeof(PersistentData));
        clients.AddComponent<TyrantChatClient>();
        // The matchmaking and game clients are kept so their handlers can be wired to the right
        // panel's join button and the lobby's buttons.
        TyrantMatchMakingClient matchMaking = clients.AddComponent<TyrantMatchMakingClient>();
        TyrantGameAndLobbyClient game = clients.AddComponent<TyrantGameAndLobbyClient>();
        // Of these roots, only "Settings" and "Clients" get PersistentData; the lobby manager
        // object does not.
        MainLobbyManager lobby = new GameObject("MainLobbyManager").AddComponent<MainLobbyManager>();

        // Both side panels sit under "main canvas/main panel", giving paths such as "main
        // canvas/main panel/left panel/chat panel".
        Transform mainPanel = SceneUI.Node(SceneUI.Canvas(null, "main canvas").transform, "main panel").transform;
        BuildLeftPanel(SceneUI.Node(mainPanel, "left panel").transform, lobby);
        BuildRightPanel(SceneUI.Node(mainPanel, "right panel").transform, lobby, matchMaking, game);
        // The popups have a root of their own, so their paths begin at "popup holder", as in
        // "popup holder/popup canvas/popup panel/name input field".
        BuildPopups(SceneUI.Node(null, "popup holder").transform, lobby);
    }

    // Chat (the channels' tabs and panels are made by the lobby) and the player's buttons.
    static void BuildLeftPanel(Transform left, MainLobbyManager lobby)
    {
        // The channel panel is left empty here.
        SceneUI.Node(left, "channel panel");
        Transform chat = SceneUI.Node(left, "chat panel").transform;
        SceneUI.Field(chat, "chat input field");
        // The send button and "chat input field" are siblings under "chat panel".
        SceneUI.Button(chat, "send button", "Send", lobby.SendButton);

        Transform buttons = SceneUI.Node(left, "left button panel").transform;
        // The name and version texts start empty.
        SceneUI.Text(buttons, "player name text", "");
        SceneUI.Text(buttons, "version text", "");
        SceneUI.Button(buttons, "options button", "Options", lobby.ButtonOptions);
        SceneUI.Button(buttons, "exit button", "Exit", lobby.ExitButton);
    }

    // The game buttons and the game lobby's panels, each a menu in its own canvas.
    static void BuildRightPanel(Transform right, MainLobbyManager lobby, TyrantMatchMakingClient matchMaking,
        TyrantGameAndLobbyClient game)
    {
        Transform buttons = SceneUI.Node(right, "right button panel").transform;
        SceneUI.Button(buttons, "create custom button", "Create game", lobby.ButtonCreateCustomGame);
        SceneUI.Button(buttons, "join custom button", "Join game", lobby.ButtonShowJoinCustomGameCanvas);
        // The ranked and quick match buttons are made without a handler.
        SceneUI.Button(buttons, "ranked button", "Ranked", null);
        SceneUI.Button(buttons, "quick match button", "Quick match", null);
        SceneUI.Button(buttons, "game runner button", "Game runner", lobby.ButtonShowGameRunnerPanel);
        SceneUI.Button(buttons, "demo button", "Demo", lobby.ButtonDemo);

        Transform games = SceneUI.Node(right, "game lobby panel").transform;
        // Each SceneUI.Menu call yields a canvas named by its second argument, holding the panel
        // named by its third. Every menu hangs under "game lobby panel".
        BuildCreatePanel(SceneUI.Menu(games, "CreateGameCanvas", "CreateCustomPanel").transform, lobby);
        Transform runner = SceneUI.Menu(games, "GameRunnerCanvas", "GameRunnerPanel").transform;
        // The runner's three fields are siblings of its "run button", which calls ButtonRunGame.
        foreach (string field in new[] { "GameNameInputField", "PlayerNameInputField", "TurnInputField" })
            SceneUI.Field(runner, field);
        SceneUI.Button(runner, "run button", "Run", lobby.ButtonRunGame);
        BuildUnitPicker(SceneUI.Menu(games, "PlayerChooseCanvas", "PlayerChoosePanel").transform, lobby);
        BuildLobbyPanel(SceneUI.Menu(games, "LobbyCanvas", "LobbyPanel").transform, lobby, game);

        // The join panel's button goes to the matchmaking client, not to the lobby manager.
        Transform join = SceneUI.Menu(games, "JoinCustomGameCanvas", "JoinCustomGamePanel").transform;
        SceneUI.Field(join, "GameNameInputField");
        SceneUI.Field(join, "GamePasswordInputField");
        SceneUI.Button(join, "join button", "Join", matchMaking.ClickJoinGameButton);
        // "Game List" gets SceneUI.ScrollContent and is left with no rows.
        SceneUI.ScrollContent(SceneUI.Node(SceneUI.Node(join, "GamesPanel").transform, "Game List").transform);
    }

    // The create-game panel (also the host's settings editor in a lobby): the settings manager on its canvas
    // reads these fields.
    static void BuildCreatePanel(Transform panel, MainLobbyManager lobby)
    {
        // panel.parent is the "CreateGameCanvas" that Menu returned the panel from.
        CustomSettingsManager settings = panel.parent.gameObject.AddComponent<CustomSettingsManager>();
        // keepCanvasActive is set only on this panel's MenuUIThing.
        panel.GetComponent<MenuUIThing>().keepCanvasActive = true;
        // Each field and control is both made here and stored in the settings manager, so renaming
        // an object here leaves its reference intact.
        settings.gameNameField = SceneUI.Field(panel, "GameNameInputField");
        settings.passwordField = SceneUI.Field(panel, "PasswordInputField");
        settings.teamsField = SceneUI.Field(panel, "TeamsInputField");
        settings.playersField = SceneUI.Field(panel, "PlayersInputField");
        settings.unitsPerPlayerField = SceneUI.Field(panel, "UnitsPerPlayerInputField");
        settings.gameSpeedField = SceneUI.Field(panel, "GameSpeedInputField");
        settings.classUniqueToggle = SceneUI.Toggle(panel, "class unique toggle", "One unit of a class per team");
        settings.archetypeUniqueToggle = SceneUI.Toggle(panel, "archetype unique toggle", "One unit of an archetype per team");
        settings.fogOfWarToggle = SceneUI.Toggle(panel, "fog of war toggle", "Fog of war");
        settings.rulesDropdown = SceneUI.Dropdown(panel, "rules dropdown");
        settings.mapDropdown = SceneUI.Dropdown(panel, "map dropdown");
        // OK and "Play vs. the AI" go to the settings manager; Cancel goes to the lobby manager.
        SceneUI.Button(panel, "create button", "OK", settings.ButtonDone);
        SceneUI.Button(panel, "offline button", "Play vs. the AI", settings.ButtonPlayOffline);
        SceneUI.Button(panel, "cancel button", "Cancel", lobby.ButtonCancelCustomGamePanel);
    }

    // The unit picker: a button for each job (Random too; the game's jobs table says which it allows) in each
    // gender.
    static void BuildUnitPicker(Transform panel, MainLobbyManager lobby)
    {
        // Enum.GetValues lists a value once for each name it has, so Distinct drops any repeats.
        // None is left out, so N jobs give 3N buttons plus Close.
        var jobs = ((JobUtility.JobEnum[])Enum.GetValues(typeof(JobUtility.JobEnum))).Distinct().Where(job => job != JobUtility.JobEnum.None);
        var genders = new[] { GenderUtility.GenderEnum.MALE, GenderUtility.GenderEnum.FEMALE, GenderUtility.GenderEnum.Random };
        var genderNames = new[] { "male", "female", "random" };
        foreach (JobUtility.JobEnum job in jobs)
        {
            for (int g = 0; g < genders.Length; g++)
            {
                // A job's name and the gender's word, so Brawler with "male" makes the button
                // "Brawler male button".
                string name = job + " " + genderNames[g];
                Button button = SceneUI.Button(panel, name + " button", name, null);
                // Each button carries its own UnitChoice holding one job and one gender, and its
                // click calls that component's Pick.
                UnitChoice choice = button.gameObject.AddComponent<UnitChoice>();
                choice.job = job;
                choice.gender = genders[g];
                button.onClick.AddPersistentListener(choice.Pick);
            }
        }
        SceneUI.Button(panel, "close button", "Close", lobby.ButtonClosePlayerChooseCanvas);
    }

    // The lobby: the teams' flags, the unassigned players and the spectators (filled by the game client from
    // the prefabs), the player's buttons and the host's.
    static void BuildLobbyPanel(Transform panel, MainLobbyManager lobby, TyrantGameAndLobbyClient game)
    {
        // "Flags Panel" starts empty.
        SceneUI.Node(panel, "Flags Panel");
        SceneUI.ScrollContent(SceneUI.Node(panel, "UnassignedPanel").transform);
        SceneUI.ScrollContent(SceneUI.Node(panel, "SpectatorsPanel").transform);
        // The unassigned and spectators buttons are made without a handler.
        SceneUI.Button(panel, "unassigned button", "Unassigned", null);
        SceneUI.Button(panel, "spectators button", "Spectators", null);
        // Ready, Not ready and Leave call the game client; Settings calls the lobby manager.
        SceneUI.Button(panel, "ready button", "Ready", game.ClickReady);
        SceneUI.Button(panel, "unready button", "Not ready", game.ClickUnready);
        SceneUI.Button(panel, "settings button", "Settings", lobby.ButtonShowEditSettingsCanvas);
        SceneUI.Button(panel, "leave button", "Leave", game.ClickLeaveGame);

        // The team dropdown and the four host buttons are grouped under "HostButtons".
        Transform host = SceneUI.Node(panel, "HostButtons").transform;
        SceneUI.Dropdown(host, "team dropdown");
        SceneUI.Button(host, "add team button", "Add team", game.ClickAddTeam);
        SceneUI.Button(host, "lock button", "Lock teams", game.ClickLockTeamsButton);
        SceneUI.Button(host, "unlock button", "Unlock teams", game.ClickUnlockTeamsButton);
        SceneUI.Button(host, "start game button", "Start game", game.ClickStartGame);
    }

    // The first-run name popup (shown until a name is set), the error, options and waiting popups.
    static void BuildPopups(Transform holder, MainLobbyManager lobby)
    {
        // Only this Menu call passes true; the other three popups use the default.
        Transform namePanel = SceneUI.Menu(holder, "popup canvas", "popup panel", true).transform;
        SceneUI.Text(namePanel, "prompt text", "Choose your player name:");
        var validator = SceneUI.Text(namePanel, "validation text", "").gameObject.AddComponent<TextValidator>();
        // Names need at least 3 characters, and the vulgarity check is on.
        validator.minChars = 3;
        validator.vulgarityCheck = true;
        validator.inputFieldToValidate = SceneUI.Field(namePanel, "name input field");
        // The validation message is the Text on the validator's own object, the "validation text".
        validator.validationMessage = validator.GetComponent<UnityEngine.UI.Text>();
        SceneUI.Button(namePanel, "ok button", "OK", lobby.ValidateAndSetName);

        // All four popups name their panel "popup panel", and three have a "close button". Their
        // paths differ only by canvas, as in "popup holder/error canvas/popup panel/close button".
        Transform error = SceneUI.Menu(holder, "error canvas", "popup panel").transform;
        SceneUI.Text(error, "error message", "");
        SceneUI.Button(error, "close button", "Close", lobby.ButtonCloseErrorPopup);

        Transform options = SceneUI.Menu(holder, "options canvas", "popup panel").transform;
        SceneUI.Button(options, "close button", "Close", lobby.ButtonCloseOptionsPopup);

        Transform waiting = SceneUI.Menu(holder, "waiting canvas", "popup panel").transform;
        // The waiting popup holds only its text and has no button.
        SceneUI.Text(waiting, "waiting text", "Waiting for the server...");
    }
}
