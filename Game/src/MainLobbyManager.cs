using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// This script is the main script that manages the Lobby scene.
/// </summary>

public class MainLobbyManager : MonoBehaviour {

	private UserSettings userSettings;

	private InputField chatInputField, nameInputField;
	private TextValidator nameValidator;

    // reference to the different clients
    private TyrantChatClient tcc;
    private TyrantMatchMakingClient tmc;
    private TyrantGameAndLobbyClient tlc;

    // references to some text fields
    private Text playerName, versionText;

    // reference to lobby custom settings manager

    private CustomSettingsManager csm;

    public bool inLobby;
	public bool inOptions;

	//information on the current chat channels, whose object type is "GameObject"
	public string currentChatChannel;

	//the prefab object for each message in a channel, and the list of 
	public GameObject messagePrefab;
	GameObject channelButtonPrefab;

	private GameObject channelsContainer;
	private GameObject messagesContainer;

	public List<GameObject> chatChannelObjects;
	public List<GameObject> chatChannelButtonObjects;

	//for testing we'll need a prefab of what will comprise the "Chat Canvas" cablet
	//which is just a scrollview instance
	public GameObject chatMessagesPrefab;

	// singleton code
	public static MainLobbyManager _instance;

// buttons on our canvas
public Button createCustomButton, joinCustomButton, rankedMatchButton, quickMatchButton;

	// frames since the chat input field was last focused
	private int chatFocusInt;

	// event handlers

	private void Start()
	{
		// Forces full screen only when no display-mode argument was passed on the command line, so
		// an explicit launch option is never overridden.
		if (!LaunchedWithDisplayMode())
		{
			Screen.fullScreen = true;
		}
            
		// "Game" is the channel whose messages go to the game and lobby client (see SendButton).
		// The ShowChatChannel("General") call below overwrites this before the first frame.
		currentChatChannel = "Game";

		GameTypeLibrary.MakeFolders(); 

		chatChannelButtonObjects = new List<GameObject>();
		chatChannelObjects = new List<GameObject>();
		channelsContainer = GameObject.Find("main canvas/main panel/left panel/channel panel");
		messagesContainer = GameObject.Find("main canvas/main panel/left panel/chat panel");
		// Settings come from the shared "Settings" object, so they are the same instance that
		// OptionsMenu and InitializeUser read and save.
		userSettings = GameObject.Find("Settings").GetComponent<MasterSettings>().userSettings;

		GameObject obj = GameObject.Find("main canvas/main panel/left panel/chat panel/chat input field");
		chatInputField = obj.GetComponent<InputField>();
		obj = GameObject.Find("main canvas/main panel/left panel/left button panel/player name text");
		playerName = obj.GetComponent<Text>();
		obj = GameObject.Find("main canvas/main panel/left panel/left button panel/version text");
		versionText = obj.GetComponent<Text>();

		nameValidator = GameObject.Find("popup holder/popup canvas/popup panel/validation text").GetComponent<TextValidator>();
		nameInputField = GameObject.Find("popup holder/popup canvas/popup panel/name input field").GetComponent<InputField>();

		chatMessagesPrefab = Resources.Load("Prefab/ChatCanvas") as GameObject;
		messagePrefab = Resources.Load("Prefab/chat message") as GameObject;
		channelButtonPrefab = Resources.Load("Prefab/game channel button") as GameObject;
		createCustomButton = GameObject.Find("main canvas/main panel/right panel/right button panel/create custom button").GetComponent<Button>();
		joinCustomButton = GameObject.Find("main canvas/main panel/right panel/right button panel/join custom button").GetComponent<Button>();
		rankedMatchButton = GameObject.Find("main canvas/main panel/right panel/right button panel/ranked button").GetComponent<Button>();
		quickMatchButton = GameObject.Find("main canvas/main panel/right panel/right button panel/quick match button").GetComponent<Button>();
		csm= GameObject.Find("main canvas/main panel/right panel/game lobby panel/CreateGameCanvas").GetComponent<CustomSettingsManager>();

		// Passes the name validator's minimum length so the options menu enforces the same name
		// rule as the first-run popup.
		OptionsMenu.Build(
			(RectTransform) GameObject.Find("popup holder").transform.Find("options canvas/popup panel"),
			csm.transform.Find("CreateCustomPanel"),
			userSettings,
			this,
			nameValidator.minChars
		);

		// Needs _instance from Awake and the prefabs loaded above. Since "General" does not exist
		// yet, this creates its panel and button.
		ShowChatChannel("General");

        // get references to the other client
        tcc = GameObject.Find("Clients").GetComponent<TyrantChatClient>();
        tmc = GameObject.Find("Clients").GetComponent<TyrantMatchMakingClient>();
        tlc = GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>();

		PopulateVersionText();

		// On first run the name popup stays open and servers are not contacted.
		// HideInitialPopupCanvas connects, so it must run after the client references above are
		// set.
		if (userSettings.isInitialized)
		{
			HideInitialPopupCanvas();
		}

        // Create the TR game event directory if it doesn't exist
        String trDir = MasterSettings.instance.internalSettings.gameEventLoaderDir;
        // The same directory check is repeated in ButtonRunGame before replay files are written.
        if (!Directory.Exists(trDir))
        {
            Directory.CreateDirectory(trDir);
        }

    }

	#region userinterface event handlers

	// custom settings button event functions

	void SetGameButtonsActive(Boolean setValue) {
		// All four game buttons always change together. Only the lobby canvas show and hide
		// methods toggle them.
		createCustomButton.interactable = joinCustomButton.interactable = rankedMatchButton.interactable = quickMatchButton.interactable = setValue;
	}

	public void SendButton()
	{
		// Chat in the "Game" channel goes to the game and lobby client. Every other channel goes
		// to the chat client.
		if (currentChatChannel.Equals("Game"))
		{
			tlc.SendButton();
		}
		else
		{
			tcc.SendButton();
		}
	}

	public void ShowChatChannelButton(string channelName)
	{
		ShowChatChannel(channelName);
	}

	/// <summary>
	/// this function guarantees that it will switch to a channel, and create one with the specified name if it doesn't already exist.
	/// </summary>
	/// <param name="channelName"></param>
	public static void ShowChatChannel(string channelName)
	{
		// Becomes current even if the channel has to be created below.
		_instance.currentChatChannel = channelName;
		bool channelFound = false;

		foreach (GameObject chatChannel in _instance.chatChannelObjects)
		{
			// Hides by scaling to zero instead of deactivating, so hidden panels stay active. If
			// several panels share the name, all of them are shown.
			chatChannel.transform.localScale = Vector3.zero;

			if (chatChannel.name.Equals(channelName))
			{
				chatChannel.transform.localScale = new Vector3(1, 1, 1);
				channelFound = true;
			}
		}

		foreach (GameObject chatChannelButton in _instance.chatChannelButtonObjects)
		{
			Button button = chatChannelButton.GetComponent<Button>();

			// The button of the visible channel is disabled, so clicking it again does nothing.
			if (button.transform.gameObject.name.Equals(channelName))
			{
				button.interactable = false;
			}
			else
			{
				button.interactable = true;
			}
		}

		if (channelFound)
		{
			return;
		}

		// These lookups run on every creation, although the same containers are cached in Start.
		GameObject channelsContainer = GameObject.Find("main canvas/main panel/left panel/channel panel");
		GameObject messagesContainer = GameObject.Find("main canvas/main panel/left panel/chat panel");

		GameObject chatMessages = Instantiate(_instance.chatMessagesPrefab, messagesContainer.transform);
		chatMessages.name = channelName;
		_instance.chatChannelObjects.Add(chatMessages);

		GameObject newChannelButton = Instantiate(_instance.channelButtonPrefab, channelsContainer.transform);
		// The object name is the key used by the show and remove methods. Channel names are
		// expected to be unique.
		newChannelButton.name = channelName;

		newChannelButton.GetComponentInChildren<Text>().text = channelName;

		Button chatButton = newChannelButton.GetComponent<Button>();
		_instance.currentChatChannel = channelName;

		_instance.chatChannelButtonObjects.Add(newChannelButton);

		// activate the prefab button

		chatButton.interactable = false;
		// A new instance has no listeners besides what the prefab brings. This clears those so
		// only the switch below runs.
		chatButton.onClick.RemoveAllListeners();

		// The lambda captures channelName, so each button always reopens its own channel.
		chatButton.onClick.AddListener(() => {
			_instance.ShowChatChannelButton(channelName);
		});

	}

	public static void RemoveChatChannel(string channelName)
	{
		// the iteration counts backwards because it might be better to iterate the
		// backward way when removing from the collection (makes logical sense.)

		for (int i = _instance.chatChannelObjects.Count - 1; i >= 0; i--)
		{
			// Walking backwards means RemoveAt does not shift items that have not been visited
			// yet. Every match is removed, including duplicates.
			GameObject chatChannel = _instance.chatChannelObjects[i];

			if (chatChannel.name.Equals(channelName))
			{
				_instance.chatChannelObjects.RemoveAt(i);

				DestroyImmediate(chatChannel);
			}
		}
		for (int i = _instance.chatChannelButtonObjects.Count - 1; i >= 0; i--)
		{
			// keep in mind iteration & order of destruction vs removal thing here.
			GameObject channelButton = _instance.chatChannelButtonObjects[i];
			if (channelButton.name.Equals(channelName))
			{
				// The entry leaves the list before it is destroyed, so the list never holds a
				// destroyed object.
				_instance.chatChannelButtonObjects.RemoveAt(i);
				DestroyImmediate(channelButton);
			}
		}

		// Removing "General" while it is current creates a fresh, empty "General" channel through
		// ShowChatChannel.
		if (_instance.currentChatChannel.Equals(channelName))
		{
			// if we're in the deleted chat channel, then go back to general chat
			ShowChatChannel("General");
		}
	}

	public void ValidateAndSetName()
	{
		// The name is saved only when the validator accepts it. Otherwise the popup stays open.
		if (nameValidator.ValidateText())
		{
			InitializeUser();
		}
	}

	public void InitializeUser()
	{
		// Marking the user initialized and saving makes Start skip the popup on later runs.
		userSettings.playerName = nameInputField.text;
		userSettings.isInitialized = true;
		userSettings.Save();
		HideInitialPopupCanvas();
	}


	#endregion

	#region ui tree manipulation

	private static void hideMenuUIThing(string parent, string name)
	{
		GameObject uiThing = GameObject.Find(parent);

		// A missing parent is ignored, so hiding something that is not in the scene does nothing.
		// A missing child still throws.
		if (uiThing == null)
		{
			return;
		}

		uiThing.transform.Find(name).gameObject.GetComponent<MenuUIThing>().showMe = false;
	}

	private static void showMenuUIThing(string parent, string name)
	{
		// There is no null check here, so the parent and child must both exist.
		GameObject uiThing = GameObject.Find(parent).transform.Find(name).gameObject;
		MenuUIThing thing = uiThing.GetComponent<MenuUIThing>();

		// Activates the panel's parent canvas, which may be inactive, before the MenuUIThing is
		// asked to show.
		uiThing.transform.parent.gameObject.SetActive(true);
		thing.showMe = true;
	}

	#endregion

	#region UI Logic

	public void HideInitialPopupCanvas()
	{
		hideMenuUIThing("popup holder", "popup canvas/popup panel");
		// Focuses chat right away so Return sends messages without a click.
		chatInputField.Select();
		chatInputField.ActivateInputField();
		ShowPlayerName();

		ConnectToServers();
	}

	public void ShowPlayerName()
	{
		playerName.text = "Hi, " + userSettings.playerName;
	}

	private static bool LaunchedWithDisplayMode()
	{
		foreach (string arg in Environment.GetCommandLineArgs())
		{
			if (arg.Equals("-screen-fullscreen", StringComparison.OrdinalIgnoreCase) ||
				arg.Equals("-window-mode", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	public void PopulateVersionText()
	{
		this.versionText.text = "Version: " + Application.version;
	}

	private void ConnectToServers()
	{
		// The chat client needs the player name before it connects. Matchmaking is started right
		// after.
		this.tcc.clientName = this.userSettings.playerName;
		this.tcc.ConnectToServer();
		this.tmc.ConnectToServer();
	}

	/// <summary>
	/// Makes the error canvas show up. )hopefully all the way.
	/// </summary>
	public static void ShowErrorCanvas(string error)
	{
		showMenuUIThing("popup holder", "error canvas/popup panel");

		GameObject canvas = GameObject.Find("popup holder").transform.Find("error canvas").gameObject;
		Text errorText = canvas.transform.Find("popup panel/error message").GetComponent<Text>();
		errorText.text = error;
	}



	//button's in the create custom game panel.

	public void ButtonCreateCustomGame()
	{
		ShowCreateGameCanvas();
	}

	public void ButtonCancelCustomGamePanel()
	{
		HideCreateGameCanvas();
	}

	public void ButtonDemo()
	{
		SceneMaster.GoToDemo();
	}

	//options buttons
	public void ButtonOptions()
	{
		// A toggle, so the options button and Escape both open and close the same menu.
		inOptions = !inOptions;
		if (inOptions)
			ShowOptionCanvas();
		else
			HideOptionCanvas();
	}

	public void ButtonMapEditor()
	{
		SceneMaster.GoToMapEditor();
	}

	public void ButtonShowGameRunnerPanel()
	{
		ShowGameRunnerCanvas();
	}

    public void ButtonRunGame()
    {

        // Set up Game Runner

        MasterLogFormatter trFormatter = new MasterLogFormatter();
        // These are the Text children of the input fields, so the displayed text is read.
        GameObject gameNameInputField = GameObject.Find("main canvas/main panel/right panel/game lobby panel/GameRunnerCanvas/GameRunnerPanel/GameNameInputField/Text");
        GameObject playerNameInputField = GameObject.Find("main canvas/main panel/right panel/game lobby panel/GameRunnerCanvas/GameRunnerPanel/PlayerNameInputField/Text");
        GameObject turnInputField = GameObject.Find("main canvas/main panel/right panel/game lobby panel/GameRunnerCanvas/GameRunnerPanel/TurnInputField/Text");

        // Create the TR game event directory if it doesn't exist
        String trDir = MasterSettings.instance.internalSettings.gameEventLoaderDir;
        if (!Directory.Exists(trDir))
        {
            Directory.CreateDirectory(trDir);
        }

        Text gameName = gameNameInputField.GetComponent<Text>();
        Text playerName = playerNameInputField.GetComponent<Text>();
        Text turnStart = turnInputField.GetComponent<Text>();

        trFormatter.gameName = gameName.text;
        trFormatter.playerName = playerName.text;

        // Runs before the scene switch, and its name fields are copied into the internal settings
        // afterwards.
        trFormatter.DownloadAndFormat();

        // Making sure proper text value was set for Start Turn
        Int32 startTurnInt;
        if (Int32.TryParse(turnStart.text, out startTurnInt))
        {
            // Values at or below zero become 0, as does unparsable text. For example "-3" and
            // "abc" both give 0, while "12" stays 12.
            if (startTurnInt <= 0)
            {
                startTurnInt = 0;
            }
            MasterSettings.instance.internalSettings.trTurnStart = startTurnInt;
        }
        else
        {
            MasterSettings.instance.internalSettings.trTurnStart = 0;
        }

        MasterSettings.instance.internalSettings.trGameName = trFormatter.gameName;
        MasterSettings.instance.internalSettings.trPlayerName = trFormatter.playerName;

        SceneMaster.GoToGameRunner();
    }

    //close error pops up button
    public void ButtonCloseErrorPopup()
	{
		Debug.Log("closing error popup button clicked");
		HideErrorCanvas();
	}

	//close options pop up button
	public void ButtonCloseOptionsPopup()
	{
		Debug.Log("closing options popup button clicked");
		inOptions = false;
		HideOptionCanvas();
	}

	//add a unit to the game
	public void ButtonAddUnit ()
	{
		ShowPlayerChooseCanvas ();
	}
	public void ButtonClosePlayerChooseCanvas()
	{
		HidePlayerChooseCanvas ();
	}
	public void ButtonShowEditSettingsCanvas()
	{
		ShowEditSettingsCanvas ();
	}

	public void ButtonShowJoinCustomGameCanvas()
	{
		ShowJoinCustomGameCanvas ();
	}

	public static void HideErrorCanvas()
	{
		Debug.Log("closing error popup static method called");
		hideMenuUIThing("popup holder", "error canvas/popup panel");
	}

	public static void ShowCreateGameCanvas()
	{
		// clearing the mode so the create custom canvas doesn't think we are editing
		_instance.csm.isEditing = false;
		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "CreateGameCanvas/CreateCustomPanel");
		// Hiding the join panel also stops server polling for games.
		HideJoinCustomGameCanvas();
		HideGameRunnerCanvas();
	}

	public static void ShowGameRunnerCanvas()
	{
		_instance.csm.isEditing = false;
		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "GameRunnerCanvas/GameRunnerPanel");
		HideJoinCustomGameCanvas();
		HideCreateGameCanvas();
	}

	public static void HideGameRunnerCanvas()
	{
		hideMenuUIThing("main canvas/main panel/right panel/game lobby panel", "GameRunnerCanvas/GameRunnerPanel");

	}

	public static void ShowEditSettingsCanvas()
    {

        // Loads the current lobby's settings before showing the panel, so the fields open filled
        // in.
        _instance.csm.isEditing = true;
		_instance.csm.LoadSettings (_instance.tlc.gameSettings);

		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "CreateGameCanvas/CreateCustomPanel");

    }

	public static void HideCreateGameCanvas()
	{
		// might not need to do this procedure
		hideMenuUIThing("main canvas/main panel/right panel/game lobby panel", "CreateGameCanvas/CreateCustomPanel");
	}

	public static void ShowWaitingCanvas()
	{
		showMenuUIThing("popup holder", "waiting canvas/popup panel");
	}

	public static void HideWaitingCanvas()
	{
		hideMenuUIThing("popup holder", "waiting canvas/popup panel");
	}

	// automatically makes the game buttons disappear because we're in the lobby now
	public static void ShowLobbyCanvas()
	{
		_instance.SetGameButtonsActive(false);
		_instance.inLobby = true;
		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "LobbyCanvas/LobbyPanel");
	}

	public static void ShowOptionCanvas()
	{
		showMenuUIThing("popup holder", "options canvas/popup panel");
	}

	public static void HideOptionCanvas()
	{
		hideMenuUIThing("popup holder", "options canvas/popup panel");
	}

	public void ExitButton()
	{
		SceneMaster.Exit();
	}

	// causes the game buttons automatically to come back.
	public static void HideLobbyCanvas()
	{
		_instance.SetGameButtonsActive(true);
		_instance.inLobby = false;
		hideMenuUIThing("main canvas/main panel/right panel/game lobby panel", "LobbyCanvas/LobbyPanel");
	}

	public static void ShowPlayerChooseCanvas()
	{
		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "PlayerChooseCanvas/PlayerChoosePanel");
	}

	public static void HidePlayerChooseCanvas()
	{
		hideMenuUIThing("main canvas/main panel/right panel/game lobby panel", "PlayerChooseCanvas/PlayerChoosePanel");
	}

	public static void HideJoinCustomGameCanvas()
	{
		// Polling runs only while the join panel is open. Every path that hides it turns polling
		// off.
		_instance.tmc.pollServerForNewGames = false;
		hideMenuUIThing("main canvas/main panel/right panel/game lobby panel", "JoinCustomGameCanvas/JoinCustomGamePanel");
	}

	public static void ShowJoinCustomGameCanvas()
	{
		showMenuUIThing("main canvas/main panel/right panel/game lobby panel", "JoinCustomGameCanvas/JoinCustomGamePanel");
		HideCreateGameCanvas();
		HideGameRunnerCanvas();

		_instance.tmc.pollServerForNewGames = true;
	}

	#endregion

	private void Update()
	{
		// chat focus int!
		// so we know the user hasn't focused on the chat a couple frames before the chat is sent
		// so that the user isn't prematurely sending their message when they highlight. (sort of a failsafe)
		chatFocusInt++;
		if (chatInputField.isFocused)
		{
			chatFocusInt = 0;
		}

		if (Input.GetKeyDown(KeyCode.Return))
		{
			Debug.Log("enter button pressed");
			Debug.Log("isFocused: " + chatInputField.isFocused + 
				" isActive(): " + chatInputField.IsActive());
			// Sends only if the field had focus on this frame or the previous one. Return pressed
			// with chat unfocused does not send.
			if (chatFocusInt <= 1)
			{
				SendButton();
				// Clears and refocuses the field so the next message can be typed right away.
				chatInputField.text = "";
				chatInputField.ActivateInputField();
			}

			// GameObject.Find skips inactive objects, so this is null once the popup is hidden,
			// and Return then only drives chat.
			GameObject namePopUpObj = GameObject.Find("popup holder/popup canvas/popup panel/name input field");
			if (namePopUpObj != null)
			{
				nameInputField = namePopUpObj.GetComponent<InputField>();
				if (nameInputField.IsActive())
				{
					ValidateAndSetName();
				}
			}
		}
		// a shortcut to opening or closing the menu.
		if (Input.GetKeyDown(KeyCode.Escape) && !OptionsMenu.TakesEscape)
		{
			ButtonOptions();
		}
	}

	// ensure that there is only one instance of lobby manager.
	public void Awake()
	{
		// A second manager destroys its whole GameObject and returns before replacing _instance.
		// The static methods always act on the first manager.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
	}
}
