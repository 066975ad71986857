/*
 * Runs a game lobby entirely in memory for a single local player, answering that player's requests
 * with the same message types a networked lobby server would send. The constructor builds the
 * lobby, its random teams and its bot manager, then seats the local player as host on the first
 * active team. Open produces the first batch of replies. Handle is called for each later request
 * and returns the replies to deliver: it dispatches chat or lobby actions, lets the bots react,
 * and turns their announcements into chat lines. After a successful start, Handle stops replying
 * and BattleBots converts the lobby's bots into battle bots.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class OfflineLobby
{
	public readonly GameLobbyXML lobby;
	public readonly LobbyBots bots;
	public GameSettings gameSettings;
	public HexCellDataList map;
	public readonly int playerId;
	/// <summary>
	/// Created with a null argument and given the local player's name and id; it stands for that
	/// player in the lobby.
	/// </summary>
	readonly TyrantServerClient seat;
	/// <summary>
	/// Set only by Start; once true, Handle returns an empty list for every request.
	/// </summary>
	bool started;

	public OfflineLobby(GameSettings gameSettings, HexCellDataList map, string playerName)
	{
		this.gameSettings = gameSettings;
		this.map = map;

		lobby = new GameLobbyXML();
		lobby.ServerInit();
		for(int teamCounter = 0; teamCounter < gameSettings.teams; teamCounter++) {
			lobby.AddRandomTeam();
		}
		bots = new LobbyBots(lobby, Environment.TickCount);

		seat = new TyrantServerClient(null);
		// A null or empty name becomes "You".
		seat.clientName = string.IsNullOrEmpty(playerName) ? "You" : playerName;
		playerId = lobby.AddPlayerToLobby(seat);
		seat.playerId = playerId;
		// The seat is added only after the teams exist, and the move below needs at least one
		// active playable team.
		lobby.playerMap[playerId].isHost = true;

		lobby.ForceMovePlayer(playerId, lobby.activePlayableTeams[0].teamType);
	}

	/// <summary>
	/// Initial replies in the order the client receives them: its player id, the settings with the
	/// map, a hint chat line, and finally the lobby state.
	/// </summary>
	public List<GeneralNetworkingMessage> Open()
	{
		List<GeneralNetworkingMessage> replies = new List<GeneralNetworkingMessage>();

		LobbyMessage idMessage = new LobbyMessage();
		idMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_PLAYER_ID;
		idMessage.message = playerId.ToString() ?? "";
		replies.Add(new GeneralNetworkingMessage(idMessage));

		LobbyMessage settingsMessage = new LobbyMessage();
		settingsMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS;
		settingsMessage.contents = gameSettings;
		settingsMessage.contents2 = map;
		replies.Add(new GeneralNetworkingMessage(settingsMessage));

		Chat(replies, "Offline game: add bots to the teams with + Add bot, pick your units and start.");
		replies.Add(LobbyState());
		return replies;
	}

	/// <summary>
	/// Returns an empty list once the game has started; otherwise the reply list always ends with a
	/// fresh lobby state, so the client sees every change the request caused.
	/// </summary>
	public List<GeneralNetworkingMessage> Handle(GeneralNetworkingMessage request)
	{
		List<GeneralNetworkingMessage> replies = new List<GeneralNetworkingMessage>();
		if(started) {
			return replies;
		}

		List<string> announcements = new List<string>();

		// Message types other than chat and lobby messages change nothing, but they still trigger
		// the bot refresh and the lobby state reply below.
		switch(request.messageType) {

		case NetworkingConstants.MESSAGE_TYPES.ChatMessage:
			ChatMessage chat = (ChatMessage)request.contents;
			// Bot commands are handed to the bots along with the player's current team, or NONE
			// when the player has no team; a command error comes back as a chat line rather than
			// an ERROR message.
			if(LobbyBots.IsCommand(chat.message)) {
				LobbyTeam seatTeam = lobby.GetLobbyTeamFromPlayerId(playerId);
				string error;
				bots.Command(chat.message, seatTeam != null ? seatTeam.teamType : TeamUtility.TeamType.NONE,
					gameSettings, announcements, out error);
				if(error != null) {
					Chat(replies, error);
				}
			} else {
				// Ordinary chat is echoed back under the seat's name.
				ChatMessage line = new ChatMessage();
				line.name = seat.clientName;
				line.message = chat.message;
				replies.Add(new GeneralNetworkingMessage(new ChatMessages(line)));
			}
			break;

		case NetworkingConstants.MESSAGE_TYPES.LobbyMessage:
			HandleLobbyMessage((LobbyMessage)request.contents, replies, announcements);
			break;
		}

		// Runs after every request so bots can react to what just changed; announcements collected
		// during handling are then sent as chat before the lobby state.
		bots.Refresh(gameSettings, announcements);
		foreach(string announcement in announcements) {
			Chat(replies, announcement);
		}
		// Rechecked because a START_GAME request in this call may have set started, and then no
		// lobby state follows the battle start message.
		if(!started) {
			replies.Add(LobbyState());
		}
		return replies;
	}

	void HandleLobbyMessage(LobbyMessage input, List<GeneralNetworkingMessage> replies, List<string> announcements)
	{
		int inputInt, inputInt2;
		// Both text fields are parsed up front and each case uses the one it needs: name usually
		// carries a player, unit or bot id, and message carries a team, difficulty or text. A case
		// whose numbers fail to parse does nothing.
		bool inputIntIsSet = int.TryParse(input.name, out inputInt);
		bool inputInt2IsSet = int.TryParse(input.message, out inputInt2);
		string error = null;

		try {
			switch(input.networkingFunction) {

			case NetworkingConstants.NETWORK_FUNCTIONS.MOVE_PLAYER:
				if(inputIntIsSet && inputInt2IsSet) {
					lobby.ForceMovePlayer(inputInt, (TeamUtility.TeamType)inputInt2);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT:
				// message holds job and gender separated by whitespace, so "3 1" adds job 3 with
				// gender 1; the unit always goes to the local player, whatever the request says.
				string[] addParts = input.message.Split();
				int addJob, addGender;
				if(addParts.Length > 1
					&& int.TryParse(addParts[0], out addJob)
					&& int.TryParse(addParts[1], out addGender)) {
					lobby.AddUnitIfAllowed(playerId, (JobUtility.JobEnum)addJob, (GenderUtility.GenderEnum)addGender, gameSettings);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.EDIT_UNIT:
				string[] editParts = input.message.Split();
				int editJob, editGender;
				// name selects which of the player's units to change; message has the same "job
				// gender" form as ADD_UNIT.
				if(inputIntIsSet
					&& editParts.Length > 1
					&& int.TryParse(editParts[0], out editJob)
					&& int.TryParse(editParts[1], out editGender)) {
					lobby.ChangeUnit(playerId, inputInt, (JobUtility.JobEnum)editJob, (GenderUtility.GenderEnum)editGender);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_UNIT:
				if(inputIntIsSet) {
					lobby.RemoveUnit(playerId, inputInt);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.ADD_TEAM:
				// A team is added only while an inactive one is left to activate.
				if(inputInt2IsSet && lobby.inactivePlayableTeams.Count > 0) {
					lobby.AddTeam((TeamUtility.TeamType)inputInt2);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_TEAM:
				// The count must exceed 2 before removal, so at least two active teams always
				// remain.
				if(inputInt2IsSet && lobby.activePlayableTeams.Count > 2) {
					lobby.RemoveTeam((TeamUtility.TeamType)inputInt2);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.LOCK_TEAMS:
				lobby.SetTeamLocks(true);
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.UNLOCK_TEAMS:
				lobby.SetTeamLocks(false);
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.READY:
				lobby.SetReadyPlayer(playerId, true);
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.UNREADY:
				lobby.SetReadyPlayer(playerId, false);
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.REQUEST_GAME_TYPE:
				GameTypePackage package = GameTypeLibrary.Find(input.message);
				if(package != null) {
					LobbyMessage typePackageMessage = new LobbyMessage();
					typePackageMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.GAME_TYPE;
					typePackageMessage.contents = package;			
					replies.Add(new GeneralNetworkingMessage(typePackageMessage));
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS:
				UpdateSettings(input, replies, announcements);
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT:
				// name is the difficulty and message is the team; AddTo may set error, which
				// becomes an ERROR reply below.
				if(inputIntIsSet && inputInt2IsSet) {
					bots.AddTo((TeamUtility.TeamType)inputInt2, (BotDifficulty)inputInt, gameSettings, announcements, out error);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_BOT:
				if(inputIntIsSet) {
					bots.RemoveBot(inputInt, announcements);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.SET_BOT_DIFFICULTY:
				if(inputIntIsSet && inputInt2IsSet) {
					bots.SetDifficulty(inputInt, (BotDifficulty)inputInt2, announcements);
				}
				break;

			case NetworkingConstants.NETWORK_FUNCTIONS.START_GAME:
				Start(replies, out error);
				break;

			// Recognised functions that need no action from this lobby.
			case NetworkingConstants.NETWORK_FUNCTIONS.SEND_NAME_CODE:
			case NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_CODE:
			case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_PLAYER_ID:
			case NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED:
			case NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS:
			case NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_LOBBY_STATE:
			case NetworkingConstants.NETWORK_FUNCTIONS.RECEIVE_GAME_SETTINGS:
			case NetworkingConstants.NETWORK_FUNCTIONS.SEND_CONNECTION_INFO:
			case NetworkingConstants.NETWORK_FUNCTIONS.LOCK_TEAM:
			case NetworkingConstants.NETWORK_FUNCTIONS.UNLOCK_TEAM:
			case NetworkingConstants.NETWORK_FUNCTIONS.UPLOAD_GAME_TYPE:
				break;
			}
		}
		catch(LobbyException rejected) {
			error = rejected.Message;
		}

		// One ERROR message covers errors from ADD_BOT, START_GAME and rejected lobby actions.
		if(error != null) {
			LobbyMessage errorMessage = new LobbyMessage();
			errorMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
			errorMessage.message = error;
			replies.Add(new GeneralNetworkingMessage(errorMessage));
		}
	}

	/// <summary>
	/// Expects contents to hold GameSettings and contents2 the map. Settings are validated first,
	/// and because of the short-circuit the map is validated only if the settings pass.
	/// </summary>
	void UpdateSettings(LobbyMessage input, List<GeneralNetworkingMessage> replies, List<string> announcements)
	{
		GameSettings settings = (GameSettings)input.contents;
		HexCellDataList mapData = (HexCellDataList)input.contents2;

		if(!settings.ValidateAgainstSettingsConstantsAndRefresh() || !mapData.ValidateAgainstSettingContants()) {
			LobbyMessage errorMessage = new LobbyMessage();
			errorMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.ERROR;
			errorMessage.message = "Game settings / map validation failed.";
			replies.Add(new GeneralNetworkingMessage(errorMessage));
			return;
		}

		// Stored before the lobby is checked, so existing units are checked against the new
		// settings; adjusted units produce only a chat announcement, not an error.
		gameSettings = settings;
		map = mapData;

		if(!lobby.ValidateAgainstGameSettings(settings)) {
			announcements.Add("Some units have been adjusted or deleted.");
		}

		// The accepted settings and map are echoed back so the client shows what the lobby now
		// uses.
		LobbyMessage settingsMessage = new LobbyMessage();
		settingsMessage.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS;
		settingsMessage.contents = gameSettings;
		settingsMessage.contents2 = map;
		replies.Add(new GeneralNetworkingMessage(settingsMessage));
	}

	/// <summary>
	/// On failure only error is set, started stays false and the lobby keeps running.
	/// </summary>
	void Start(List<GeneralNetworkingMessage> replies, out string error)
	{
		error = null;
		if(!lobby.CanStartGame()) {
			error = "Inactive players in lobby or not all players have units.";
			return;
		}

		// Maps are refreshed before the battle is built from these settings.
		gameSettings.Refreshmaps();
		started = true;

		GameMessage battleStart = new GameMessage();
		battleStart.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_FRESH_GAME_STATE;
		battleStart.contents = lobby.BuildBattle(gameSettings);
		battleStart.contents2 = map;
		replies.Add(new GeneralNetworkingMessage(battleStart));
	}

	/// <summary>
	/// Only bots whose team is still an active playable team join the battle, so bots left on
	/// removed teams are dropped.
	/// </summary>
	public LocalBots BattleBots()
	{
		LocalBots battleBots = new LocalBots();
		foreach(LobbyPlayer bot in bots.Bots) {
			LobbyTeam chosenTeam = lobby.GetLobbyTeamFromPlayerId(bot.playerId);
			if(chosenTeam != null && lobby.activePlayableTeams.Contains(chosenTeam)) {
				// Adding the player id keeps the values different for bots built within the same
				// tick.
				battleBots.bots.Add(new BattleBot(bot.playerId, Environment.TickCount + bot.playerId, bot.botDifficulty));
			}
		}
		return battleBots;
	}

	GeneralNetworkingMessage LobbyState()
	{
		LobbyMessage message = new LobbyMessage();
		message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_LOBBY_STATE;
		// The lobby is masked for the local player's id.
		message.contents = lobby.MaskedGameLobby(playerId);
		return new GeneralNetworkingMessage(message);
	}

	/// <summary>
	/// Adds a chat line with no sender name.
	/// </summary>
	static void Chat(List<GeneralNetworkingMessage> replies, string message)
	{
		ChatMessage chatMessage = new ChatMessage();
		chatMessage.message = message;
		replies.Add(new GeneralNetworkingMessage(new ChatMessages(chatMessage)));
	}
}
