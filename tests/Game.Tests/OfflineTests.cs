/*
 * Exercises play against bots without a network, with an offline lobby and the battle simulation
 * in the same process. Lobby builds a three-team lobby through the lobby's own message handler,
 * Start sends the player's units, readiness and the start request, then builds and starts a
 * simulation from the state it returns, and Run steps that simulation with a fixed STEP until it
 * exits or reaches a turn. The tests run in the order Lobby, Start, Run and check four things:
 * that bots win a full game, that their requests are accepted, that equal seeds give equal request
 * sequences, and that difficulty changes how often a bot picks a damaging move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Play vs. the AI headless: the offline lobby with its bots, then the battle it starts played by
/// the bots (LocalBots, as BattleManager drives them) on the simulation, stepped as the client steps it.
/// </summary>
public class OfflineTests
{
	/// <summary>
	/// The same value goes to the bots' Play and to Tick, so bots plan over exactly the time the
	/// simulation then advances.
	/// </summary>
	const float STEP = 20f;

	/// <summary>Hands that make each request on the simulation and record whether it was taken.</summary>
	class CheckedHands : IBattleBotHands
	{
		/// <summary>
		/// Must be set before the first request, since every method here calls into it.
		/// </summary>
		public BattleSimulation sim;
		/// <summary>
		/// Holds every request in the order made; refused holds only the ones the simulation
		/// returned false for. Whole runs are compared by these lists, so equal lists mean equal
		/// bot behaviour.
		/// </summary>
		public readonly List<string> refused = new List<string>();
		public readonly List<string> requests = new List<string>();

		public void Deploy(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing)
		{
			Note(sim.DeployUnit(unitId, tile, facing), "deploy " + unitId + " " + tile + " " + facing);
		}

		public void Premove(int unitId, Move move)
		{
			// The turn counter is part of the text, so the same premove queued on different turns
			// does not compare equal across runs.
			Note(sim.AddToMoveQueue(unitId, move, false), "premove " + unitId + " " + move + " turn " + sim.battleData.turnCounter);
		}

		public void CancelPremove(int unitId)
		{
			Note(sim.CancelPremove(unitId, true), "cancel " + unitId + " turn " + sim.battleData.turnCounter);
		}

		void Note(bool taken, string request)
		{
			requests.Add(request);
			if (!taken) refused.Add(request);
		}
	}

	/// <summary>
	/// The name and message fields carry the request's arguments; for ADD_BOT they hold the
	/// difficulty and the team type as integer strings.
	/// </summary>
	static List<GeneralNetworkingMessage> Request(OfflineLobby offline, NetworkingConstants.NETWORK_FUNCTIONS function, string name = null, string message = null)
	{
		return offline.Handle(new GeneralNetworkingMessage(new LobbyMessage { networkingFunction = function, name = name, message = message }));
	}

	static List<GeneralNetworkingMessage> Chat(OfflineLobby offline, string line)
	{
		return offline.Handle(new GeneralNetworkingMessage(new ChatMessage { message = line }));
	}

	static IEnumerable<string> Lines(List<GeneralNetworkingMessage> replies)
	{
		// Replies that are not chat are dropped by OfType, and each chat reply may add several
		// lines.
		return replies.Select(reply => reply.contents).OfType<ChatMessages>().SelectMany(chat => chat.chatMessageList).Select(chat => chat.message);
	}

	static string Error(List<GeneralNetworkingMessage> replies)
	{
		// Returns the text of the first ERROR reply, or null when the request produced none.
		var error = replies.Select(reply => reply.contents as LobbyMessage)
			.FirstOrDefault(message => message != null && message.networkingFunction == NetworkingConstants.NETWORK_FUNCTIONS.ERROR);
		return error != null ? error.message : null;
	}

	/// <summary>A three-team offline lobby opened by the player, one bot on each enemy team.</summary>
	static OfflineLobby Lobby(BotDifficulty difficulty)
	{
		// Content is loaded before the lobby is built because the lobby and its settings use it.
		MasterSettings.LoadContent(ContentSource.Base.folder);
		var offline = new OfflineLobby(new GameSettings { teams = 3 }, new HexCellDataList().Load(), "Alice");
		Assert.Contains(Lines(offline.Open()), line => line.Contains("+ Add bot"));
		Assert.True(offline.lobby.playerMap[offline.playerId].isHost);
		// Team 0 belongs to the player, which is why the loop below skips one team.
		Assert.Same(offline.lobby.activePlayableTeams[0], offline.lobby.GetLobbyTeamFromPlayerId(offline.playerId));
		// "+ Add bot" on each enemy team's flag.
		foreach (LobbyTeam team in offline.lobby.activePlayableTeams.Skip(1).ToList())
		{
			Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT, ((int)difficulty).ToString(), ((int)team.teamType).ToString());
		}
		// Two bots must sit on two different teams, one per enemy team.
		Assert.Equal(2, offline.bots.Bots.Select(bot => offline.lobby.GetLobbyTeamFromPlayerId(bot.playerId)).Distinct().Count());
		return offline;
	}

	/// <summary>The battle the lobby's start sends, on the simulation (the bots' seeds are theirs).</summary>
	static BattleSimulation Start(OfflineLobby offline)
	{
		// Starting before the player has units and is ready must fail with an error.
		Assert.NotNull(Error(Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.START_GAME)));
		// The unit request's message is the job and gender as two space-separated integers.
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT, null, (int)JobUtility.JobEnum.Brawler + " " + (int)GenderUtility.GenderEnum.MALE);
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT, null, (int)JobUtility.JobEnum.Spatulamancer + " " + (int)GenderUtility.GenderEnum.FEMALE);
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.READY);
		var start = Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.START_GAME);
		// Single fails unless the start produces exactly one reply.
		var battle = (GameMessage)start.Single().contents;
		Assert.Equal(NetworkingConstants.NETWORK_FUNCTIONS.SEND_FRESH_GAME_STATE, battle.networkingFunction);
		var sim = new BattleSimulation((BattleSerializable)battle.contents, offline.gameSettings,
			BattleMap.FromCellData((HexCellDataList)battle.contents2), new SimulationSettings(), null);
		sim.StartBattle();
		return sim;
	}

	static void Run(BattleSimulation sim, Action step, int turns = int.MaxValue)
	{
		// With the default turns of int.MaxValue, only the EXIT phase ends the loop.
		for (int i = 0; sim.battleData.levelPhase != BattleSerializable.LevelPhaseType.EXIT && sim.battleData.turnCounter < turns; i++)
		{
			// The limit of 60000 steps turns a stalled battle into a failure that reports its
			// phase and turn.
			Assert.True(i < 60000, "the battle got stuck in " + sim.battleData.levelPhase + " at turn " + sim.battleData.turnCounter);
			// The bots act before each tick, so their requests are applied by the step that
			// follows.
			step();
			sim.Tick(STEP);
		}
	}

	[Fact]
	public void OfflineGameWithOneBotPerEnemyTeamIsPlayedByTheBotsToAVictory()
	{
		OfflineLobby offline = Lobby(BotDifficulty.NORMAL);
		// The lobby's buttons: + Add bot, its difficulty, X; and /kickbot.
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.ADD_BOT, ((int)BotDifficulty.EASY).ToString(), ((int)offline.lobby.activePlayableTeams[1].teamType).ToString());
		LobbyPlayer added = offline.bots.Bots.Last();
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.SET_BOT_DIFFICULTY, added.playerId.ToString(), ((int)BotDifficulty.NORMAL).ToString());
		Assert.Equal(BotDifficulty.NORMAL, added.botDifficulty);
		Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.REMOVE_BOT, added.playerId.ToString());
		Assert.Contains(Lines(Chat(offline, "/bot 2 easy")), line => line.Contains("joined"));
		Assert.Equal(4, offline.bots.Bots.Count());
		Chat(offline, "/kickbot");
		Chat(offline, "/kickbot");
		Assert.Equal(2, offline.bots.Bots.Count());

		BattleSimulation sim = Start(offline);
		// After the start, a chat command to the lobby gets no reply.
		Assert.Empty(offline.Handle(new GeneralNetworkingMessage(new ChatMessage { message = "/bot" })));
		LocalBots bots = offline.BattleBots();
		Assert.Equal(2, bots.bots.Count);
		Assert.All(bots.bots, bot => Assert.Equal(BotDifficulty.NORMAL, bot.difficulty));
		// The player's units are played by a bot of the player's own.
		bots.bots.Add(new BattleBot(offline.playerId, 7, BotDifficulty.EASY));
		int won = 0;
		// Counts BattleWon events, so a second victory fails the assertion that exactly one
		// occurred.
		sim.BattleWon += () => won++;
		Run(sim, () => bots.Play(sim, STEP));

		Assert.Equal(1, won);
		Assert.True(sim.battleData.battleTeams.Count(team => !team.teamDead()) <= 1);
		// Fights were fought, not only drained away.
		Assert.Contains(sim.battleData.battleUnits.Values, unit => sim.battleData.scoreboard.unitData[unit.unitId].timeDamageTaken < 50f && unit.health < unit.maxHealth);
	}

	/// <summary>Every deployment, premove and cancellation the bots ask for is taken; the same seeds play the same game again.</summary>
	[Fact]
	public void BotRequestsAreLegalAndTheSameForTheSameSeeds()
	{
		var games = new List<List<string>>();
		OfflineLobby offline = Lobby(BotDifficulty.NORMAL);
		// Each game gets its own copy of this initial state, since the simulation changes the data
		// it plays.
		BattleSerializable battle = (BattleSerializable)Start(offline).battleData.CreateCopy();
		foreach (int game in new[] { 1, 2 })
		{
			var sim = new BattleSimulation((BattleSerializable)battle.CreateCopy(), offline.gameSettings, BattleMap.FromCellData(offline.map), new SimulationSettings(), null);
			sim.StartBattle();
			var hands = new CheckedHands { sim = sim };
			// Each bot is seeded with its player id, so both games use the same seeds.
			var bots = offline.bots.Bots.Select(bot => new BattleBot(bot.playerId, bot.playerId, BotDifficulty.NORMAL)).ToList();
			bots.Add(new BattleBot(offline.playerId, 3, BotDifficulty.EASY));
			// Play is capped at 16 turns, which is enough to compare the two runs' requests.
			Run(sim, () => bots.ForEach(bot => bot.Play(sim, hands, STEP, float.MaxValue)), 16);
			Assert.Empty(hands.refused);
			Assert.Contains(hands.requests, request => request.StartsWith("deploy"));
			// More than 8 premoves shows the bots really played rather than idled.
			Assert.True(hands.requests.Count(request => request.StartsWith("premove")) > 8);
			games.Add(hands.requests);
		}
		Assert.Equal(games[0], games[1]);
	}

	/// <summary>A Brawler beside an enemy: HARD always queues a move that hurts the enemy, EASY not always.</summary>
	[Fact]
	public void HarderBotsPreferMovesThatDamageAnEnemy()
	{
		var damaging = new Dictionary<BotDifficulty, int>();
		// Each difficulty gets 8 seeds, so its count of damaging choices ranges from 0 to 8.
		foreach (BotDifficulty difficulty in Enum.GetValues(typeof(BotDifficulty)))
		{
			for (int seed = 0; seed < 8; seed++)
			{
				// The lobby's bot difficulty has no effect here, because only the bot created
				// below plays.
				OfflineLobby offline = Lobby(BotDifficulty.EASY);
				Request(offline, NetworkingConstants.NETWORK_FUNCTIONS.ADD_UNIT, null, (int)JobUtility.JobEnum.Brawler + " " + (int)GenderUtility.GenderEnum.MALE);
				// Builds the battle straight from the lobby, skipping the start messages.
				var sim = new BattleSimulation(offline.lobby.BuildBattle(offline.gameSettings), offline.gameSettings,
					BattleMap.FromCellData(offline.map), new SimulationSettings(), null);
				sim.StartBattle();
				while (sim.battleData.levelPhase != BattleSerializable.LevelPhaseType.BattleExecution) sim.Tick(STEP);
				BattleSerializable bs = sim.battleData;
				BattleUnitSerializable mine = bs.battleUnits.Values.First(unit => bs.GetPlayerFromUnit(unit.unitId).playerId == offline.playerId);
				// Picks the first living unit on a team other than the player's.
				BattleUnitSerializable enemy = bs.battleUnits.Values.First(unit => bs.GetTeamFromUnit(unit) != bs.GetTeamFromUnit(mine) && unit.health > 0f);
				// The enemy is put beside the Brawler, and the Brawler is next to act.
				BattleRules.Place(bs, enemy, HexCoordinates.GetNeighborCoords(BattleRules.Tile(mine), DirectionUtility.sideHexagonDirections.east));
				// Moving the Brawler to the front of the turn order makes it the unit the bot acts
				// for.
				bs.unitTurnOrder.Remove(mine.unitId);
				bs.unitTurnOrder.Insert(0, mine.unitId);
				var hands = new CheckedHands { sim = sim };
				new BattleBot(offline.playerId, seed, difficulty).Play(sim, hands, STEP, float.MaxValue);
				Assert.Empty(hands.refused);
				Assert.NotNull(mine.premove);
				AbilityInstance ability = mine.GetAbilityForAction(mine.premove.action);
				// The queued move's outcome is predicted rather than played. A premove with no
				// ability counts as not hurting.
				bool hurts = ability != null && ability.WhatWillHappen(mine.premove, bs, null, sim.map).Item1.battleUnits[enemy.unitId].health < enemy.health;
				damaging[difficulty] = damaging.GetValueOrDefault(difficulty) + (hurts ? 1 : 0);
			}
		}
		// HARD must hurt the enemy for all 8 seeds, while EASY must miss at least once.
		Assert.Equal(8, damaging[BotDifficulty.HARD]);
		Assert.True(damaging[BotDifficulty.EASY] < 8);
	}
}
