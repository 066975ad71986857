/*
 * Two cooperating pieces drive a game lobby. The lobby client reads its port, secret, host id and
 * matchmaking host from command-line flags, announces the lobby once it connects, and reports
 * player counts, settings and game start to the matchmaking server. It accepts settings pushed
 * back only when the message carries the same secret, and it acknowledges them. The serializable
 * lobby keeps the real state in fixed team fields, rebuilds its lookup lists and maps from them
 * with PostLoadInit, and hands out player and unit ids from pools. ServerInit must run before any
 * other call on a new server lobby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// Every outgoing message carries myPort as its name and the shared secret, so the server can tell
/// which lobby process sent it.
/// </summary>
public class TyrantMatchMakingLobbyClient : TyrantClient<LobbyMessage, LobbyMessage>
{
	/// <summary>
	/// Set from --secret. It is attached to every outgoing message, and incoming messages are
	/// ignored unless their secret matches it exactly.
	/// </summary>
	public string secret;
	public string gameName;
	public string hostId;
	public string mmHost;

	/// <summary>
	/// Set from --port. It is sent as a string in the name field of each message.
	/// </summary>
	public int myPort;
	public GameSettings gameSettings;
	public HexCellDataList gridData;
	/// <summary>
	/// Uses mmHost as it stands at call time and falls back to loopback when it is null or empty.
	/// It also drops any settings and grid data received earlier.
	/// </summary>
	public override void SetPortAndIP()
	{
		this.port = masterSettings.clientSettings.matchMakingClient.port;
		this.ip = String.IsNullOrEmpty(mmHost) ? "127.0.0.1" : mmHost;
		this.gameSettings = null;
		this.gridData = null;
	}
	public void Start()
	{
		GrabArgs();

	}
	/// <summary>
	/// Messages with no secret or a different secret are dropped without a reply. Among matching
	/// messages, only SEND_GAME_SETTINGS is acted on.
	/// </summary>
	public override void OnIncomingData(LobbyMessage input)
	{
		if(!String.IsNullOrEmpty(input.secret))
		{
			if(input.secret.Equals(secret))
			{
				if(input.networkingFunction == NetworkingConstants.NETWORK_FUNCTIONS.SEND_GAME_SETTINGS)
				{
					ReceiveSettingsFromMatchMakingServer(input);
				}
				
			}
			
		}
		
		
	}
	
	/// <summary>
	/// Each flag takes the next argument as its value. If a flag repeats, the last value wins.
	/// --port goes through Convert.ToInt32, which throws on a non-numeric value.
	/// </summary>
	void GrabArgs()
	{
		String[] args = System.Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++) {
			if(args[i].Equals("--port"))
			{
				 myPort = Convert.ToInt32(args[i+1]);
			}
			 
			if(args[i].Equals("--secret"))
			{
				secret = args[i+1];

			}
			if(args[i].Equals("--hostId"))
			{
				hostId = args[i+1];

			}
			if(args[i].Equals("--mmHost"))
			{
				mmHost = args[i+1];
				
			}
		
		}
		Debug.Log("myPort: " + myPort + " hostId: " + hostId);
	}
	/// <summary>
	/// The lobby-created announcement is sent only after the base connection succeeds, so a failed
	/// connect sends nothing.
	/// </summary>
	public override bool ConnectToServer()
	{
		if(!base.ConnectToServer())
		{
			return false;
		}
		LobbyCreated();
		return true;
	}
	
	public void SendNumPlayersToMatchmakingServer(int numPlayers)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.name = myPort.ToString() ?? "";
		lm.secret = secret;
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_PLAYER_COUNT;
		lm.message = numPlayers.ToString() ?? "";
		Send(lm);
		
	}
	
	/// <summary>
	/// Bundles the given settings with whatever grid data was last received from the server. That
	/// data is null if nothing has arrived since SetPortAndIP.
	/// </summary>
	public void SendGameSettingsToMatchmakingServer(GameSettings gs)
	{
		LobbyMessage lm = new LobbyMessage();
		lm.name = myPort.ToString() ?? "";
		lm.secret = secret;
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.UPDATE_GAME_SETTINGS;
		lm.contents = gs;
		lm.contents2 = gridData;
		Send(lm);
	}
	
	public void SendGameStartedMessageToServer()
	{
		LobbyMessage lm = new LobbyMessage();
		lm.name = myPort.ToString() ?? "";
		lm.secret = secret;
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.START_GAME;
		Send(lm);
	}
	private void LobbyCreated()
	{
		LobbyMessage lm = new LobbyMessage();
		lm.name = myPort.ToString() ?? "";
		lm.secret = secret;
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.LOBBY_CREATED;
		Send(lm);
	}
	
	/// <summary>
	/// The payloads are cast directly, so a message carrying other types throws
	/// InvalidCastException. After storing them, it replies with RECEIVE_GAME_SETTINGS as an
	/// acknowledgement.
	/// </summary>
	private void ReceiveSettingsFromMatchMakingServer( LobbyMessage data)
	{
		gameSettings = (GameSettings)data.contents;
		gridData =  (HexCellDataList)data.contents2;
		LobbyMessage lm = new LobbyMessage();
		lm.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.RECEIVE_GAME_SETTINGS;
		lm.name = myPort.ToString() ?? "";
		lm.secret = secret;
		Send(lm);
	}
}

/// <summary>
/// Only the ten team fields and their contents are serialized. Every collection marked not
/// serialized is rebuilt from those teams by PostLoadInit after a load.
/// </summary>
[Serializable]
[SerializeAll]
public class GameLobbyXML : TyrantSerializable
{
	/// <summary>
	/// Maps player id to player. It is built from team membership, so a player in no team is absent
	/// after PostLoadInit.
	/// </summary>
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public Dictionary<int, LobbyPlayer> playerMap;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<LobbyTeam> inactivePlayableTeams;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<LobbyTeam> activePlayableTeams;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<int> availablePlayerIds;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<int> availableUnitIds;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<LobbyTeam> allTeams;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public Dictionary<TeamUtility.TeamType, LobbyTeam> allTeamsMap;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public List<LobbyTeam> allPlayableTeams;
	public LobbyTeam unassignedTeam;
	public LobbyTeam spectatorTeam;
	public LobbyTeam redTeam;
	public LobbyTeam orangeTeam;
	public LobbyTeam yellowTeam;
	public LobbyTeam greenTeam;
	public LobbyTeam blueTeam;
	public LobbyTeam violetTeam;
	public LobbyTeam blackTeam;
	public LobbyTeam whiteTeam;
	/// <summary>
	/// The teams must exist before PostLoadInit, because it reads them. The shuffle must follow
	/// PostLoadInit, because that is where the inactive list is built. The id pools are created
	/// fresh here and are not rebuilt by PostLoadInit.
	/// </summary>
	public void ServerInit()
	{
		unassignedTeam = new LobbyTeam(TeamUtility.TeamType.None);
		spectatorTeam = new LobbyTeam(TeamUtility.TeamType.SPECTATOR);
		redTeam = new LobbyTeam(TeamUtility.TeamType.RED);
		orangeTeam = new LobbyTeam(TeamUtility.TeamType.ORANGE);
		yellowTeam = new LobbyTeam(TeamUtility.TeamType.YELLOW);
		greenTeam = new LobbyTeam(TeamUtility.TeamType.GREEN);
		blueTeam = new LobbyTeam(TeamUtility.TeamType.BLUE);
		violetTeam = new LobbyTeam(TeamUtility.TeamType.VIOLET);
		blackTeam = new LobbyTeam(TeamUtility.TeamType.DARK);
		whiteTeam = new LobbyTeam(TeamUtility.TeamType.WHITE);

		PostLoadInit();
		ScrambleInactiveTeamList();
		availablePlayerIds = MakeAvailablePlayerIds();
		availableUnitIds = MakeAvailableUnitIds();
	}
	/// <summary>
	/// Playable teams are listed in the fixed order red to white. Unassigned and spectator are in
	/// allTeams but never in the playable lists. Each team's active flag decides whether it joins
	/// the active or the inactive list. Dictionary.Add throws if two teams share a type or a player
	/// id appears twice.
	/// </summary>
	public override void PostLoadInit()
	{
		playerMap = new Dictionary<int, LobbyPlayer>();
		allTeamsMap = new Dictionary<TeamUtility.TeamType, LobbyTeam>();
		allTeams = new List<LobbyTeam>();
		allPlayableTeams = new List<LobbyTeam>();
		inactivePlayableTeams = new List<LobbyTeam>();
		activePlayableTeams = new List<LobbyTeam>();
		allPlayableTeams.Add(redTeam);
		allPlayableTeams.Add(orangeTeam);
		allPlayableTeams.Add(yellowTeam);
		allPlayableTeams.Add(greenTeam);
		allPlayableTeams.Add(blueTeam);
		allPlayableTeams.Add(violetTeam);
		allPlayableTeams.Add(blackTeam);
		allPlayableTeams.Add(whiteTeam);

		allTeams.AddRange(allPlayableTeams);
		allTeams.Add(unassignedTeam);
		allTeams.Add(spectatorTeam);

		foreach (LobbyTeam team in allTeams)
		{			
			if(allPlayableTeams.Contains(team))
			{
				if(!team.active)
				{
					inactivePlayableTeams.Add(team);				
				}
				else
				{
					activePlayableTeams.Add(team);		
				}
			}
			allTeamsMap.Add(team.teamType,team);
			foreach (LobbyPlayer lobbyPlayer in team.teamPlayers) {
				
				playerMap.Add(lobbyPlayer.playerId, lobbyPlayer);
			}
		}
	}
	
	/// <summary>
	/// Returns true only when nothing had to be removed. Units are scanned from the end of each
	/// player's list, and players in team order, so the later duplicate is kept. For example, with
	/// classUnique, [Knight, Mage, Knight] keeps index 2 and index 1, then drops index 0, giving
	/// [Mage, Knight].
	/// </summary>
	public bool ValidateAgainstGameSettings(GameSettings gs)
	{
		bool removedSomething = false;
		foreach (LobbyTeam lobbyTeam in allPlayableTeams)
		{
			if(gs.archetypeUnique || gs.classUnique)
			{
				List<JobUtility.ArchetypeEnum> foundArchs = new List<JobUtility.ArchetypeEnum>();
				List<JobUtility.JobEnum> foundClasses = new List<JobUtility.JobEnum>();
				foreach (LobbyPlayer lobbyPlayer in lobbyTeam.teamPlayers)
				{
					for (int i = lobbyPlayer.lobbyUnits.Count - 1; i >= 0; i--) {
						LobbyUnit lobbyUnit = lobbyPlayer.lobbyUnits[i];
						UnitMeta um = JobsMeta.instance.jobMap[lobbyUnit.job];
						
						
						if(gs.classUnique || gs.archetypeUnique)
						{
							if(foundClasses.Contains(lobbyUnit.job) || (gs.archetypeUnique && foundArchs.Contains(um.archetype) ))
							{
								lobbyPlayer.lobbyUnits.RemoveAt(i);
								removedSomething = true;
							}
							else
							{
								foundClasses.Add(lobbyUnit.job);
								foundArchs.Add(um.archetype);
							}
						}
					}
				}
			}
			// Trimming keeps the first unitsPerPlayer units. With a limit of 2, [A, B, C] becomes
			// [A, B].
			foreach (LobbyPlayer lobbyPlayer in lobbyTeam.teamPlayers)
			{
				if(lobbyPlayer.lobbyUnits.Count > gs.unitsPerPlayer)
				{
					int countToRemove = lobbyPlayer.lobbyUnits.Count - gs.unitsPerPlayer;
					lobbyPlayer.lobbyUnits.RemoveRange(gs.unitsPerPlayer, countToRemove);
					removedSomething = true;
				}

			}
		}

		return !removedSomething;
	}
	public void ScrambleInactiveTeamList()
	{
		List<LobbyTeam> lt = new List<LobbyTeam>();
	
		// Draws one team at random each pass and moves it to the new list until the source is
		// empty. Next's upper bound is exclusive, so every remaining team can be drawn.
		for (int i = this.inactivePlayableTeams.Count - 1; i >= 0 ; i--) {
			int ri = Utility.random.Next(0,inactivePlayableTeams.Count);
			lt.Add(this.inactivePlayableTeams[ri]);
			this.inactivePlayableTeams.RemoveAt(ri);								
		}
		this.inactivePlayableTeams = lt;
	}
	
	//Move inactive to active
	public void AddRandomTeam()
	{
		// The first inactive team is taken. After ScrambleInactiveTeamList that is a random one.
		// This throws once every playable team is active.
		if(inactivePlayableTeams.Count > 0)
		{
			inactivePlayableTeams[0].active = true;
			activePlayableTeams.Add(inactivePlayableTeams[0]);
			inactivePlayableTeams.RemoveAt(0);			
		}
		else
		{
			throw new LobbyException("Add random team failed.");
		}
	}
	
	
	/// <summary>
	/// Throws KeyNotFoundException for an unknown player and LobbyException when that player has no
	/// unit with this id.
	/// </summary>
	LobbyUnit FindUnit(int playerId, int unitId)
	{
		foreach (LobbyUnit lobbyUnit in playerMap[playerId].lobbyUnits) {
			if(lobbyUnit.unitId == unitId)
			{
				return lobbyUnit;
			}
		}
		throw new LobbyException("Find unit failed for player id " + playerId + " and unit id " + unitId);
	}
	/// <summary>
	/// The null checks only log, and execution continues. The unit takes the id at the front of the
	/// pool. Ids returned by removals are appended at the back, so they are reused last. This
	/// throws LobbyException when the player is ready or the pool is empty.
	/// </summary>
	public void AddUnit(int playerId, JobUtility.JobEnum job, GenderUtility.GenderEnum gender)
	{
		Debug.Log("trying to add for playerId " + playerId);
		if(playerMap == null)
		{
			Debug.Log("playermap null");
		}
		LobbyPlayer lp = playerMap[playerId];
		if(lp == null)
		{
			Debug.Log("lb null");
		}
		
		if(availableUnitIds == null)
		{
			Debug.Log("availableUnitIds null");
		}
		if(!lp.isReady)
		{
			if(availableUnitIds.Count > 0)
			{

			
				int unitId = availableUnitIds[0];
				availableUnitIds.RemoveAt(0);
				
				lp.lobbyUnits.Add(new LobbyUnit(unitId,gender, job));
				Debug.Log("gameLobbXML post add: " + ToXML());
				return;
			}
			
			
		}
		throw new LobbyException("Add unit failed");
		
		
	}
	
	/// <summary>
	/// Does nothing for a ready player.
	/// </summary>
	public void ChangeUnit(int playerId, int unitId, JobUtility.JobEnum job, GenderUtility.GenderEnum gender)
	{
		if(!playerMap[playerId].isReady)
		{
			LobbyUnit lu = FindUnit(playerId, unitId);
			lu.job = job;
			lu.gender = gender;	
		}
	}
	
	/// <summary>
	/// Does nothing for a ready player. For a player who is not ready, FindUnit throws if the unit
	/// is not found.
	/// </summary>
	public void RemoveUnit(int playerId, int unitId)
	{
		LobbyPlayer lp = playerMap[playerId];
		if(!lp.isReady)
		{
			LobbyUnit lu = FindUnit(playerId, unitId);
			lp.lobbyUnits.Remove(lu);
			// The id goes back to the pool, as it does when the player leaves a team.
			availableUnitIds.Add(lu.unitId);			
		}
		
	}
	
	/// <summary>
	/// Blocks the start while anyone is unassigned or any player on an active team has no units.
	/// Spectators are not checked. With no active teams at all, this returns true.
	/// </summary>
	public bool CanStartGame()
	{
		if(unassignedTeam.teamPlayers.Count > 0)
		{
			return false;
		}
		foreach (LobbyTeam team in activePlayableTeams) {
			foreach (LobbyPlayer player in team.teamPlayers) {
				if(player.lobbyUnits.Count <= 0)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Checks run in this order: the player must be on some team (any team, including unassigned or
	/// spectator); the job must exist in the settings' job map; uniqueness is checked for
	/// non-Random jobs; then capacity is checked.
	/// </summary>
	public bool AddUnitIfAllowed(int playerId, JobUtility.JobEnum job, GenderUtility.GenderEnum gender, GameSettings gameSettings) 
	{
		
		LobbyTeam lt = GetLobbyTeamFromPlayerId(playerId);
		
		UnitMeta um = null;
		if(lt == null)
		{			
			return false;
		}

		
		if(!gameSettings.jobsMeta.jobMap.TryGetValue(job, out um))
		{
			return false;
		}
		
		if(!job.Equals(JobUtility.JobEnum.Random))
		{

			if(gameSettings.archetypeUnique || gameSettings.classUnique)
			{
				foreach (LobbyPlayer lobbyPlayer in lt.teamPlayers)
				{
					// Only units of players already marked ready, and the adding player's own, count
					// against uniqueness, so two players not yet ready can both hold the same job or
					// archetype.
					if(!lobbyPlayer.isReady && lobbyPlayer.playerId != playerId)
					{
						continue;
					}
					foreach (LobbyUnit lobbyUnit in lobbyPlayer.lobbyUnits)
					{
						
						if(gameSettings.classUnique && lobbyUnit.job == job)
						{
							return false;
						}
						
						UnitMeta otherUm = null;
						if(gameSettings.archetypeUnique && gameSettings.jobsMeta.jobMap.TryGetValue(lobbyUnit.job, out otherUm) && otherUm.archetype == um.archetype)
						{
							return false;
						}
					}
				}
			}
		}
		// The team cap is four units in total, across all of its players. For example, if the team
		// holds 3 units, unitsPerPlayer is 2 and this player has 1, the add succeeds and the team
		// reaches 4. The next attempt then fails, because 4 is not less than 4.
		if(GetTotalUnitsForTeam(lt.teamType) < 4 && playerMap[playerId].lobbyUnits.Count < gameSettings.unitsPerPlayer)
		{
			AddUnit(playerId, job, gender);		
			return true;
		}
		
		return false;
		
		
	}
	
	/// <summary>
	/// Produces one battle team per active team, in active-list order. Each unit starts with health
	/// 1. Random jobs and genders are resolved here, so each call can give a different roster.
	/// </summary>
	public BattleSerializable BuildBattle(GameSettings gameSettings)
	{
		BattleSerializable battle = new BattleSerializable();
		battle.battleTeams = new List<BattleTeamSerializable>();
		battle.turnCounter = 1;
		foreach (LobbyTeam lobbyTeam in activePlayableTeams)
		{
			BattleTeamSerializable battleTeam = new BattleTeamSerializable();
			battleTeam.teamType = lobbyTeam.teamType;
			battle.battleTeams.Add(battleTeam);
			
			foreach (LobbyPlayer lobbyPlayer in lobbyTeam.teamPlayers)
			{
				BattlePlayerSerializable battlePlayer = new BattlePlayerSerializable();
				battlePlayer.playerId = lobbyPlayer.playerId;
				battlePlayer.playerName = lobbyPlayer.playerName;
				battlePlayer.playerSecret = lobbyPlayer.playerSecret;
				battleTeam.battlePlayers.Add(battlePlayer);				
				
				foreach (LobbyUnit lobbyUnit in lobbyPlayer.lobbyUnits)
				{
					BattleUnitSerializable battleUnit = new BattleUnitSerializable();
					battleUnit.unitId = lobbyUnit.unitId;
					battleUnit.gender = lobbyUnit.gender;	
					battleUnit.job = lobbyUnit.job;
					battleUnit.health = 1;
					if(battleUnit.job == JobUtility.JobEnum.Random)
					{
						battleUnit.job = JobUtility.GetRandomJob(gameSettings.jobsMeta);	
					}

					if(battleUnit.gender == GenderUtility.GenderEnum.Random)
					{
						battleUnit.gender = GenderUtility.GetRandomGender();
					}
					battlePlayer.units.Add(battleUnit);
				}
			}
		}
		return battle;
	}
	
	/// <summary>
	/// Masks a copy made by a byte round trip, so the live lobby keeps its real jobs and genders.
	/// PostLoadInit is required because the copy's lookup collections are not serialized. The
	/// copy's id pools are not rebuilt.
	/// </summary>
	public GameLobbyXML MaskedGameLobby(int playerId)
	{
		
		byte[] byteGameLobb =  ToByteArray();
		foreach (LobbyPlayer player in unassignedTeam.teamPlayers) {
			Debug.Log("pre mask unassigned player id: " + player.playerId);
		}
		GameLobbyXML gameLobb = new GameLobbyXML();
		gameLobb = (GameLobbyXML)gameLobb.LoadFromByteArray(byteGameLobb);
		gameLobb.PostLoadInit();
		gameLobb.MaskData(playerId);
		foreach (LobbyPlayer player in gameLobb.unassignedTeam.teamPlayers) {
			Debug.Log("pre mask unassigned player id: " + player.playerId);
		}
		return gameLobb;
	}
	
	/// <summary>
	/// Resets job and gender to None on every team except the requester's own, including unassigned
	/// and spectator. Unit ids and counts stay visible. If the player is on no team, playerTeam is
	/// null and every team is masked.
	/// </summary>
	public void MaskData(int playerId) 
	{
		Debug.Log("trying to mask for playerId " + playerId);
		LobbyTeam playerTeam = GetLobbyTeamFromPlayerId(playerId);
	
		foreach (LobbyTeam team in allTeams)
		{
			if(playerTeam != team)
			{
				foreach (LobbyPlayer lobbyPlayer in team.teamPlayers)
				{
					foreach (LobbyUnit lobbyUnit in lobbyPlayer.lobbyUnits)
					{
						lobbyUnit.gender = GenderUtility.GenderEnum.None;
						lobbyUnit.job = JobUtility.JobEnum.None;
					}
				}
			}		
		}
	}
	
	
	/// <summary>
	/// Searches teams in allTeams order and returns null when no team holds the id.
	/// </summary>
	public LobbyTeam GetLobbyTeamFromPlayerId(int playerId)
	{		
		foreach (LobbyTeam lobbyTeam in allTeams) {
			foreach (LobbyPlayer lobbyPlayer in lobbyTeam.teamPlayers) {
				if(lobbyPlayer.playerId == playerId)
				{
					return lobbyTeam;
				}
			}
		}
		return null;
	}

	
	
	/// <summary>
	/// Throws KeyNotFoundException for an unknown id.
	/// </summary>
	public void SetReadyPlayer(int playerId, bool setValue)
	{
		playerMap[playerId].isReady = setValue;
	}
	
	/// <summary>
	/// The team is marked inactive and appended to the inactive list only if it is not already
	/// there. Its players are then moved to the unassigned team. The loop runs backwards because
	/// MovePlayer removes each player from this team's list.
	/// </summary>
	public void RemoveTeam(TeamUtility.TeamType team)
	{
		LobbyTeam lobbyTeam = allTeamsMap[team];
		lobbyTeam.active = false;
		if(activePlayableTeams.Contains(lobbyTeam))
		{
			activePlayableTeams.Remove(lobbyTeam);
		}
		if(!inactivePlayableTeams.Contains(lobbyTeam))
		{
			inactivePlayableTeams.Add(lobbyTeam);
		}
		for (int i = lobbyTeam.teamPlayers.Count - 1; i >= 0; i--) {
			LobbyPlayer lp = lobbyTeam.teamPlayers[i];
			MovePlayer(lp.playerId, TeamUtility.TeamType.None);
		}
	}
	
	/// <summary>
	/// Only teams in the inactive list can be added. Unassigned and spectator never are, so adding
	/// them always throws, as does adding a team that is already active.
	/// </summary>
	public void AddTeam(TeamUtility.TeamType team)
	{
		LobbyTeam lobbyTeam = allTeamsMap[team];
		if(inactivePlayableTeams.Contains(lobbyTeam))
		{
			inactivePlayableTeams.Remove(lobbyTeam);
			lobbyTeam.active = true;
			activePlayableTeams.Add(lobbyTeam);
		}
		else
		{
			throw new LobbyException("Add " + team + " team failed.");
		}
		
		
	}
	
	public int GetTotalUnitsForTeam(TeamUtility.TeamType team)
	{
		LobbyTeam lobbyTeam = allTeamsMap[team];
		int numUnits = 0;
		foreach (LobbyPlayer lobbyPlayer in lobbyTeam.teamPlayers) {
			numUnits += lobbyPlayer.lobbyUnits.Count;
		}
		return numUnits;
	}
	
 
	/// <summary>
	/// Unlike MovePlayer, this ignores team locks and the player's ready flag. It still enforces
	/// the four-unit team cap, and the player still loses their units and ready state.
	/// </summary>
	public bool ForceMovePlayer(int playerId, TeamUtility.TeamType team)
	{
		
		if(GetTotalUnitsForTeam(team) < 4)
		{
			LobbyTeam lobbyTeam = allTeamsMap[team];
			LobbyPlayer lp = playerMap[playerId];				
			
			RemovePlayerFromAllTeams(lp.tsc);
			lobbyTeam.teamPlayers.Add(lp);			
			return true;
		}
		
		return false;
			
	}
	/// <summary>
	/// Requires an unlocked target, a target under four units and a player who is not ready. Moving
	/// a player to their current team re-adds them at the end with no units.
	/// </summary>
	public bool MovePlayer(int playerId, TeamUtility.TeamType team)
	{
		LobbyTeam lobbyTeam = allTeamsMap[team];
		if(!lobbyTeam.locked && (GetTotalUnitsForTeam(team) < 4))
		{
			LobbyPlayer lp = playerMap[playerId];
			
			if(!lp.isReady)
			{
				RemovePlayerFromAllTeams(lp.tsc);
				lobbyTeam.teamPlayers.Add(lp);
				return true;
			}			
		}
		return false;
		
		
	}
	
	/// <summary>
	/// Ids run from 0 to MAX_PLAYERS - 1.
	/// </summary>
	List<int> MakeAvailablePlayerIds()
	{
		List<int> availId = new List<int>();
		for (int i = 0; i < SettingsConstants.MAX_PLAYERS; i++) {
			availId.Add(i);
		}
		return availId;
	}
	/// <summary>
	/// One id for every possible unit: MAX_PLAYERS times MAX_UNITS_PER_PLAYER.
	/// </summary>
	List<int> MakeAvailableUnitIds()
	{
		List<int> availId = new List<int>();
		for (int i = 0; i < SettingsConstants.MAX_PLAYERS * SettingsConstants.MAX_UNITS_PER_PLAYER; i++) {
			availId.Add(i);
		}
		return availId;
	}
	public void RemovePlayerFromAllTeams(TyrantServerClient tsc)
	{
		// Matches by client connection rather than id. A moved player loses ready state and all
		// units; their unit ids are returned to availableUnitIds.
		foreach (LobbyTeam lobbyTeam in allTeams) {
			// The loop runs backwards, so RemoveAt does not skip the next player.
			for (int i = lobbyTeam.teamPlayers.Count - 1; i >= 0; i--) {
				LobbyPlayer lobbyPlayer = lobbyTeam.teamPlayers[i];
				if(lobbyPlayer.tsc == tsc)
				{
					lobbyTeam.teamPlayers.RemoveAt(i);
					lobbyPlayer.isReady = false;
					foreach (LobbyUnit lobbyUnit in lobbyPlayer.lobbyUnits) {
						availableUnitIds.Add(lobbyUnit.unitId);
					}
					lobbyPlayer.lobbyUnits = new List<LobbyUnit>();
				}
			}
		}
	}
	
	/// <summary>
	/// Only the first player with this connection is removed. The -1 sentinel cannot clash with a
	/// real key, because pool ids start at 0. The freed id is appended to the back of the pool.
	/// </summary>
	public void RemovePlayerFromMap(TyrantServerClient tsc)
	{
		int idToRemove = -1;
		foreach (KeyValuePair<int, LobbyPlayer> kp in playerMap) {
			if(kp.Value.tsc == tsc)
			{
				idToRemove = kp.Key;
				break;
			}
		}
		if(idToRemove != -1)
		{
			playerMap.Remove(idToRemove);
			availablePlayerIds.Add(idToRemove);
		}		
	}
	
	/// <summary>
	/// Clears team membership and returns unit ids before the player id itself is freed.
	/// </summary>
	public void RemovePlayerFromLobby(TyrantServerClient tsc)
	{
		RemovePlayerFromAllTeams(tsc);
		RemovePlayerFromMap(tsc);
	}
	
	/// <summary>
	/// New players always start on the unassigned team. Ids come from the front of the pool: a
	/// fresh lobby gives 0, then 1. If player 0 then leaves, the next join gets 2, because 0 was
	/// appended after the remaining ids. Returns -1 when the pool is empty.
	/// </summary>
	public int AddPlayerToLobby(TyrantServerClient tsc)
	{
		if(availablePlayerIds.Count > 0)
		{
			int id = availablePlayerIds[0];
			LobbyPlayer lobbyPlayer = new LobbyPlayer(id, tsc);
			playerMap.Add(id, lobbyPlayer);
			unassignedTeam.teamPlayers.Add(lobbyPlayer);
			availablePlayerIds.Remove(id);
			return id;
		}
		else
		{
			Debug.Log("player limit met. probably shouldn't be happening");
			return -1;
		}
	}
	
	/// <summary>
	/// Only playable teams are affected, so unassigned and spectator stay open to MovePlayer.
	/// </summary>
	public void SetTeamLocks(bool setValue)
	{
		foreach (LobbyTeam lobbyTeam in allPlayableTeams) {
			lobbyTeam.locked = setValue;
		}
	}
	
}

/// <summary>
/// The connection and secret are marked not to be serialized. They stay only on the live server
/// object, not on serialized copies.
/// </summary>
[Serializable]
[SerializeAll]
public class LobbyPlayer : TyrantSerializable
{
	public int playerId;
	public string playerName;
	public bool isHost;
	public bool isReady;
	[System.Xml.Serialization.XmlArray("lobbyUnits")]
	[System.Xml.Serialization.XmlArrayItem("lobbyUnit")]
		public List<LobbyUnit> lobbyUnits;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public string playerSecret;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public TyrantServerClient tsc;
	public bool isBot;
	public BotDifficulty botDifficulty;
	/// <summary>
	/// Guarantees that lobbyUnits is never null, even for a player built without arguments.
	/// </summary>
	public LobbyPlayer() : base()
	{
		lobbyUnits = new List<LobbyUnit>();		
	}
	
	/// <summary>
	/// The name is read from the connection, so tsc must not be null.
	/// </summary>
	public LobbyPlayer(int playerId, TyrantServerClient tsc) : this()
	{
		this.playerId = playerId;
		this.tsc = tsc;
		this.playerName = tsc.clientName;		
		this.isReady = false;
		this.isHost = false;
	}
}

/// <summary>
/// Job and gender may hold Random, which BuildBattle resolves, or None after MaskData hides them.
/// </summary>
[Serializable]
[SerializeAll]
public class LobbyUnit : TyrantSerializable
{
	public GenderUtility.GenderEnum gender;
	public JobUtility.JobEnum job;
	public int unitId;
	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	[DoNotSerialize]
	public UnitMeta unitMeta;
	
	public LobbyUnit(int unitId, GenderUtility.GenderEnum gender, JobUtility.JobEnum job)
	{
		this.unitId = unitId;
		this.gender = gender;
		this.job = job;
	}
	
	public LobbyUnit()
	{
	}			
}
