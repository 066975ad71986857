/*
 * Drives the battle engine headless through whole battles built by the lobby from the shipped
 * content and map, stepping it with Tick in fixed 20-unit steps. NewBattle wires every simulation
 * event into a shared string list and starts the battle. TickUntil, ToFight and Unit let each test
 * reach a phase and pick units by turn order. The tests then check deployment, premoves, turn
 * execution, time drain, ghosts, rollback and XML round trips against both the recorded event
 * order and the battle state. Each test gets its own temporary log folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The battle rules engine headless: a battle built by the lobby with the shipped content and map,
/// driven as BattleManager and SaltGameServerHelper drive it (StartBattle, then Tick per fixed step).
/// </summary>
public class BattleSimulationTests : IDisposable
{
	/// <summary>
	/// Fixed step passed to every Tick; the drain test divides it by 1000, treating it as
	/// milliseconds.
	/// </summary>
	const float STEP = 20f;
	/// <summary>
	/// A unique folder per test-class instance, so parallel or repeated runs never share battle
	/// logs.
	/// </summary>
	readonly string logDir = Path.Combine(Path.GetTempPath(), "battlesim-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Each event is recorded as its name, optionally followed by a space and details; tests split
	/// on spaces to compare names.
	/// </summary>
	readonly List<string> events = new List<string>();
	/// <summary>
	/// The battle under test, set by NewBattle and read by every helper below.
	/// </summary>
	BattleSimulation sim;

	/// <summary>An ability that deals 30 damage to the unit on its target tile (the issue 6 hook in its plainest use).</summary>
	public class Strike : AbilityInstance
	{
		public override List<MiniEvent> Execute(BattleSimulation sim, Move move)
		{
			var hit = new MiniEvent();
			// Finds the target by shifting the caster's own tile by the move's direction; if no
			// unit stands there, whatever Damage does with that lookup decides the outcome.
			var target = sim.battleData.GetUnitAtCoordinates(move.moveDirection.newHexCoordinates(BattleRules.Tile(parent)));
			BattleRules.Damage(sim.battleData, target, 30f, parent.unitId, hit);
			// TurnsRunPremoves expects this cooldown to still read 2 after the next turn has
			// passed.
			remainingCooldown = 2;
			return new List<MiniEvent> { hit };
		}
	}

	public void Dispose()
	{
		// Only tests that pass BattleLogs write into logDir, so the folder may not exist.
		if (Directory.Exists(logDir))
		{
			Directory.Delete(logDir, true);
		}
	}

	/// <summary>Two teams of one player with two units each, built by the lobby; every event is written to events.</summary>
	BattleSimulation NewBattle(BattleLogs logs = null)
	{
		// Content is loaded on every call, so each test starts from the base content.
		MasterSettings.LoadContent(ContentSource.Base.folder);
		var rules = new GameSettings();
		var lobby = new GameLobbyXML();
		lobby.ServerInit();
		lobby.AddRandomTeam();
		lobby.AddRandomTeam();
		// One Brawler player and one Spatulamancer player, each adding a second Random unit, give
		// four units in total.
		foreach (JobUtility.JobEnum job in new[] { JobUtility.JobEnum.Brawler, JobUtility.JobEnum.Spatulamancer })
		{
			int player = lobby.AddPlayerToLobby(new TyrantServerClient(null));
			// Puts the player on the team type the lobby lists for that index, so each player
			// lands on a different team.
			Assert.True(lobby.ForceMovePlayer(player, lobby.activePlayableTeams[player].teamType));
			Assert.True(lobby.AddUnitIfAllowed(player, job, GenderUtility.GenderEnum.MALE, rules));
			Assert.True(lobby.AddUnitIfAllowed(player, JobUtility.JobEnum.Random, GenderUtility.GenderEnum.Random, rules));
		}
		var map = BattleMap.FromCellData(new HexCellDataList().Load());
		// Handlers are attached only after construction, so any events raised by the constructor
		// are not recorded.
		sim = new BattleSimulation(lobby.BuildBattle(rules), rules, map, new SimulationSettings(), logs);
		sim.ClockAdvanced += previous => events.Add("ClockAdvanced " + previous);
		sim.TurnTimeUp += () => events.Add("TurnTimeUp");
		sim.StateLoaded += () => events.Add("StateLoaded");
		sim.BattleRestarting += () => events.Add("BattleRestarting");
		sim.ScoresChanged += () => events.Add("ScoresChanged");
		sim.CountdownStarting += () => events.Add("CountdownStarting");
		sim.TimeDamageDealt += (unit, damage) => events.Add("TimeDamageDealt " + unit.unitId);
		sim.ActionExecuted += id => events.Add("ActionExecuted " + id);
		// Captures the move timer and its maximum at the moment the turn ends; the first test
		// reads this as the turn's window.
		sim.TurnEnded += id => events.Add("TurnEnded " + id + " " + sim.minimumMoveTimer + "/" + sim.minimumMoveTimerMax);
		sim.BattleWon += () => events.Add("BattleWon");
		sim.BattleEnding += () => events.Add("BattleEnding");
		sim.UnitDeployed += (id, tile, facing) => events.Add("UnitDeployed " + id);
		sim.PremoveChanged += id => events.Add("PremoveChanged " + id);
		sim.GhostMoved += id => events.Add("GhostMoved " + id);
		sim.RolledBack += fastForward => events.Add("RolledBack " + fastForward);
		sim.CaughtUp += resume => events.Add("CaughtUp");
		sim.TurnActivated += activation => events.Add("TurnActivated " + activation.turn);
		sim.StartBattle();
		return sim;
	}

	/// <summary>
	/// The step cap (50000 × 20 = 1,000,000 per run) turns a stalled phase into a failure that
	/// names the phase instead of hanging.
	/// </summary>
	void TickUntil(Func<bool> done, int maxSteps = 50000)
	{
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < maxSteps, "the battle got stuck in " + sim.battleData.levelPhase);
			sim.Tick(STEP);
		}
	}

	/// <summary>Through the countdowns and the deployment (everybody deploys automatically) to the first turn.</summary>
	void ToFight()
	{
		TickUntil(() => sim.battleData.levelPhase == BattleSerializable.LevelPhaseType.BattleExecution);
	}

	BattleUnitSerializable Unit(int index)
	{
		// Indexes the current turn order, which rotates as turns pass, so the same index can name
		// different units later.
		return sim.battleData.battleUnits[sim.battleData.unitTurnOrder[index]];
	}

	/// <summary>
	/// A skip order that only carries a facing; the tests use it as the cheapest always-valid
	/// premove.
	/// </summary>
	static Move Skip(DirectionUtility.sideHexagonDirections facing)
	{
		return new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(facing));
	}

	[Fact]
	public void LobbyBattlePlaysThroughDeploymentAndTurnsToVictoryWithItsEventsInOrder()
	{
		NewBattle(BattleLogs.Create(logDir, "game", true, true, false, false));
		BattleSerializable bs = sim.battleData;
		// StartBattle itself raises only StateLoaded; countdowns begin on later ticks.
		Assert.Equal(new[] { "StateLoaded" }, events);
		Assert.Equal(BattleSerializable.LevelPhaseType.SETUP, bs.levelPhase);
		Assert.Equal(4, bs.battleUnits.Count);
		foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
		{
			Assert.Equal(100f, unit.health);
			Assert.NotNull(unit.abilityFour);
			Assert.Equal(AbilityUtility.AbilityEnum.zeeNoUlt, unit.ultimate.id);
			Assert.Same(unit, unit.abilityOne.parent);
			Assert.Equal(unit.job == JobUtility.JobEnum.Spatulamancer, SpatulamancyDivination.IsSpatulamancer(unit));
			Assert.NotNull(bs.scoreboard.unitData[unit.unitId]);
		}
		// Each team needs at least two tiles for its two units, and the two areas must not
		// overlap.
		Assert.All(bs.battleTeams, team => Assert.True(team.deployArea.Count >= 2));
		Assert.Empty(bs.battleTeams[0].deployArea.Intersect(bs.battleTeams[1].deployArea));

		TickUntil(() => bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment);
		BattleTeamSerializable first = bs.battleTeams[0], second = bs.battleTeams[1];
		// Only the first team deploys by hand; the second is left to the automatic deployment.
		foreach (BattleUnitSerializable unit in first.battlePlayers[0].units)
		{
			Assert.True(sim.DeployUnit(unit.unitId, sim.FreeDeployTiles(unit.unitId)[0], DirectionUtility.sideHexagonDirections.east));
		}
		ToFight();
		Assert.Equal(4, bs.unitTurnOrder.Count);
		Assert.NotEqual(bs.GetTeamFromUnit(Unit(0)), bs.GetTeamFromUnit(Unit(1)));

		// The second team skips every turn; the first never orders anything and is drained away.
		TickUntil(() =>
		{
			foreach (BattleUnitSerializable unit in second.battlePlayers[0].units)
			{
				// Orders are queued again only once the last one has been consumed and the unit is
				// alive, so the second team never runs out of orders.
				if (unit.premove == null && unit.health > 0f)
				{
					sim.AddToMoveQueue(unit.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false);
				}
			}
			// Also checks that the last turn's mini events are never null, even before any turn
			// has run.
			Assert.NotNull(sim.GetLastTurnMiniEvents());
			return bs.levelPhase == BattleSerializable.LevelPhaseType.EXIT;
		});

		Assert.True(first.teamDead());
		Assert.False(second.teamDead());
		// The first team is expected to die only from time drain, so each of its units has taken
		// at least its full 100 health in time damage.
		Assert.All(first.battlePlayers[0].units, unit => Assert.True(bs.scoreboard.unitData[unit.unitId].timeDamageTaken >= 100f));
		Assert.False(bs.IsGhost(first.battlePlayers[0].units[0]));

		// Order: loaded, countdown, deploys, the fight countdown, the round, then turns; each
		// TurnEnded comes before any tick of its window, and the final turn's window before the end.
		var names = events.Select(e => e.Split(' ')[0]).ToList();
		// PremoveChanged is filtered out because premove events can interleave with the deploy
		// sequence.
		Assert.Equal(new[] { "StateLoaded", "CountdownStarting", "UnitDeployed", "UnitDeployed", "UnitDeployed", "UnitDeployed", "CountdownStarting" },
			names.Where(n => n != "PremoveChanged").Take(7));
		int won = names.IndexOf("BattleWon"), ending = names.IndexOf("BattleEnding");
		Assert.True(names.IndexOf("BattleRestarting") < names.IndexOf("TurnEnded"));
		// BattleWon must follow the last TurnEnded, then at least one clock advance, then
		// BattleEnding.
		Assert.True(names.LastIndexOf("TurnEnded") < won && won < names.IndexOf("ClockAdvanced", won) && names.IndexOf("ClockAdvanced", won) < ending);
		Assert.Contains("TimeDamageDealt", names);
		for (int i = 0; i < events.Count; i++)
		{
			if (names[i] != "TurnEnded")
			{
				continue;
			}
			string[] window = events[i].Split(' ')[2].Split('/');
			// A turn ends either with the window already at zero or freshly reset to its maximum.
			Assert.True(window[0] == "0" || window[0] == window[1], events[i]);
			int next = names.IndexOf("ClockAdvanced", i);
			// When the window was reset, the next ClockAdvanced carries the full maximum as its
			// previous value, e.g. "ClockAdvanced 900".
			Assert.True(window[0] == "0" || events[next] == "ClockAdvanced " + window[1], events[next]);
			// Each TurnEnded is immediately followed by the next TurnActivated, with nothing in
			// between.
			Assert.Equal("TurnActivated", names[i + 1]);
		}

		Assert.True(File.Exists(Path.Combine(logDir, "game", "states", "1.xml")));
		// A state file is saved per turn, from 1 up to turnCounter − 1, which is the last
		// completed turn.
		Assert.True(File.Exists(Path.Combine(logDir, "game", "states", (bs.turnCounter - 1) + ".xml")));
		Assert.Contains("UNIT_ACTION_ACTIVATION turn 1 ", File.ReadAllText(Path.Combine(logDir, "game", "event.log")));
		Assert.Equal(bs.turnCounter - 1, sim.localActivations.Count);
		// Each activation's sync summary has four non-empty entries, the same count as the
		// battle's units.
		Assert.All(sim.localActivations.Values, a => Assert.Equal(4, a.syncSummary.Split(';', StringSplitOptions.RemoveEmptyEntries).Length));
	}

	[Fact]
	public void DeploymentRefusesOthersTilesTakenTilesTwiceDeployedUnitsAndLateDeploys()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		TickUntil(() => bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment);
		BattleUnitSerializable a = bs.battleTeams[0].battlePlayers[0].units[0], b = bs.battleTeams[0].battlePlayers[0].units[1];
		HexCoordinates tile = sim.FreeDeployTiles(a.unitId)[0];
		var facing = DirectionUtility.sideHexagonDirections.east;

		// The other team's deploy tile, a null tile and an unknown unit id are all refused.
		Assert.False(sim.DeployUnit(a.unitId, bs.battleTeams[1].deployArea[0], facing));
		Assert.False(sim.DeployUnit(a.unitId, null, facing));
		Assert.False(sim.DeployUnit(99, tile, facing));
		// A freshly built coordinate with the same X and Z is accepted, so tiles are matched by
		// value, not by reference.
		Assert.True(sim.DeployUnit(a.unitId, new HexCoordinates(tile.X, tile.Z), facing));
		Assert.Equal(new[] { tile.X, tile.Z }, new[] { a.gridX, a.gridZ });
		Assert.Equal(facing, a.hexDirection);
		// A deployed unit cannot deploy again, even on a free tile.
		Assert.False(sim.DeployUnit(a.unitId, sim.FreeDeployTiles(a.unitId)[0], facing));
		Assert.False(sim.DeployUnit(b.unitId, tile, facing));
		Assert.DoesNotContain(tile, sim.FreeDeployTiles(b.unitId));

		// Leaves team 0 a single tile, already taken by a, so b has nowhere to deploy
		// automatically.
		bs.battleTeams[0].deployArea.RemoveRange(1, bs.battleTeams[0].deployArea.Count - 1);
		ToFight();
		// An undeployed unit is dropped from the turn order and its health is set to zero.
		Assert.DoesNotContain(b.unitId, bs.unitTurnOrder);
		Assert.Equal(0f, b.health);
		Assert.False(sim.DeployUnit(b.unitId, tile, facing));
	}

	/// <summary>What a server sends, as "event to whom".</summary>
	class Outbox : IGameMessageSender
	{
		public readonly List<string> sent = new List<string>();
		/// <summary>
		/// Both sends assume the message contents are a GameMessage and record only its battle
		/// event and recipient.
		/// </summary>
		public void BroadcastToEveryone(GeneralNetworkingMessage message) { sent.Add(((GameMessage)message.contents).battleEvent + " to all"); }
		public void SendTo(GeneralNetworkingMessage message, TyrantServerClient client) { sent.Add(((GameMessage)message.contents).battleEvent + " to " + client.playerId); }
	}

	// The server answers each deploy request: another player's unit and a tile outside the area are refused to the
	// player who asked, a good one goes to everybody.
	[Fact]
	public void TheServerRefusesABadDeployToThePlayerWhoAsked()
	{
		NewBattle();
		var outbox = new Outbox();
		var server = new SaltGameServerHelper(outbox, sim);
		BattleSerializable bs = sim.battleData;
		TickUntil(() => bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment);
		BattlePlayerSerializable player = bs.battleTeams[0].battlePlayers[0];
		BattleUnitSerializable mine = player.units[0], theirs = bs.battleTeams[1].battlePlayers[0].units[0];
		var seat = new TyrantServerClient(null) { playerId = player.playerId };
		// Three requests in order: another player's unit, own unit on the enemy area, and a valid
		// own deploy.
		foreach (var request in new[] { Tuple.Create(theirs, sim.FreeDeployTiles(theirs.unitId)[0]), Tuple.Create(mine, bs.battleTeams[1].deployArea[0]),
			Tuple.Create(mine, sim.FreeDeployTiles(mine.unitId)[0]) })
		{
			// Unit id travels as a byte, and the facing rides in contents2 as a skip move.
			var deploy = new GameMessage { battleEvent = BattleConstants.BATTLE_EVENTS.DEPLOY, id = (byte)request.Item1.unitId, contents = request.Item2, contents2 = Skip(DirectionUtility.sideHexagonDirections.east) };
			server.HandleGameMessage(seat, deploy);
		}
		string refused = BattleConstants.BATTLE_EVENTS.REQUEST_INVALID + " to " + player.playerId;
		// The two refusals go only to the asking player's id; the valid deploy is broadcast.
		Assert.Equal(new[] { refused, refused, BattleConstants.BATTLE_EVENTS.DEPLOY + " to all" }, outbox.sent);
	}

	[Fact]
	public void PremovesAreCheckedReplacedAndCancelled()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		BattleUnitSerializable unit = bs.battleUnits.Values.First();
		// Orders are refused before the unit has deployed.
		Assert.False(sim.AddToMoveQueue(unit.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false)); // not deployed
		ToFight();
		unit = Unit(1);
		events.Clear();

		Assert.True(sim.AddToMoveQueue(unit.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false));
		Move strike = new Move(BattleUnitSerializable.UnitAction.abilityOne, new MoveDirection(1, 0, DirectionUtility.sideHexagonDirections.east));
		// A second valid order replaces the first rather than queuing behind it.
		Assert.True(sim.AddToMoveQueue(unit.unitId, strike, false));
		Assert.Equal(strike, unit.premove);
		// The stored premove equals the order but is a different object.
		Assert.NotSame(strike, unit.premove);
		// With abilityTwo on cooldown, that order is refused along with the ultimate, END_CHANNEL
		// and a ghost step by a living unit; the earlier premove survives all four.
		unit.abilityTwo.remainingCooldown = 2;
		Assert.False(sim.AddToMoveQueue(unit.unitId, new Move(BattleUnitSerializable.UnitAction.abilityTwo, new MoveDirection()), false));
		Assert.False(sim.AddToMoveQueue(unit.unitId, new Move(BattleUnitSerializable.UnitAction.ultimate, new MoveDirection()), false));
		Assert.False(sim.AddToMoveQueue(unit.unitId, new Move(BattleUnitSerializable.UnitAction.END_CHANNEL, new MoveDirection()), false));
		Assert.False(sim.AddToMoveQueue(unit.unitId, Move.GhostStep(BattleRules.Tile(unit), HexCoordinates.GetNeighborCoords(BattleRules.Tile(unit), unit.hexDirection)), false));
		Assert.Equal(strike, unit.premove);

		Assert.True(sim.CancelPremove(unit.unitId, true));
		Assert.Null(unit.premove);
		Assert.False(sim.CancelPremove(unit.unitId, true));
		// Three events: the two accepted orders and the one successful cancel; refused orders and
		// the failed second cancel raise none.
		Assert.Equal(new[] { "PremoveChanged", "PremoveChanged", "PremoveChanged" }, events.Select(e => e.Split(' ')[0]));
	}

	[Fact]
	public void TurnsRunPremovesThroughTheAbilitiesAndSkipStunnedUnits()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		ToFight();
		BattleUnitSerializable striker = Unit(0), stunned = Unit(1), target = Unit(2), other = Unit(3);
		var strike = new Strike();
		strike.id = AbilityUtility.AbilityEnum.Slam;
		striker.abilityOne = strike;
		// Re-links the abilities to this unit, so the new Strike's parent is the striker.
		striker.setAbilitiesParent();
		// Moves the target to the first map tile no unit occupies.
		BattleRules.Place(bs, target, sim.map.tiles.Keys.First(tile => !bs.playerPositions.ContainsKey(tile)));
		// The move direction holds the offset from striker to target as signed bytes, which Strike
		// adds back to the striker's tile.
		Move move = new Move(BattleUnitSerializable.UnitAction.abilityOne, new MoveDirection((sbyte)(target.gridX - striker.gridX), (sbyte)(target.gridZ - striker.gridZ), DirectionUtility.sideHexagonDirections.east));
		Assert.True(sim.AddToMoveQueue(striker.unitId, move, false));
		stunned.isStunned = true;
		Move kept = Skip(DirectionUtility.sideHexagonDirections.west);
		Assert.True(sim.AddToMoveQueue(stunned.unitId, kept, false));
		events.Clear();

		sim.Tick(STEP);
		// One tick runs the turn: 100 − 30 = 70, recorded in the scoreboard and as a tier-two
		// adjustment on the target.
		Assert.Equal(70f, target.health);
		Assert.Equal(30f, bs.scoreboard.unitData[striker.unitId].damageHistory[new DamageBreakdownKey(striker.unitId, target.unitId)].damage);
		var damage = (DamageAdjustment)sim.GetLastTurnMiniEvents()[0].tierTwoAdjustments[target.unitId][0];
		Assert.Equal(30f, damage.damage);
		Assert.Equal(2, strike.remainingCooldown);
		Assert.Null(striker.premove);
		Assert.Equal(move, striker.lastAction);
		Assert.Equal(2, bs.turnCounter);
		// After the turn, the window is reset to its full 900, the next activation is turn 1, and
		// scores change last.
		Assert.Equal(new[] { "ActionExecuted " + striker.unitId, "TurnEnded " + striker.unitId + " 900/900", "TurnActivated 1", "ScoresChanged" }, events);

		TickUntil(() => bs.turnCounter == 3);
		TurnActivation skipped = sim.localActivations[2];
		// The stunned unit's turn passes with no premove used; the stun is cleared and its queued
		// order stays for its next turn.
		Assert.True(skipped.stunned);
		Assert.Null(skipped.premove);
		Assert.False(stunned.isStunned);
		Assert.Equal(kept, stunned.premove);
		Assert.Empty(sim.GetLastTurnMiniEvents());
		// Both acting units have moved to the back of the order.
		Assert.Equal(new[] { target.unitId, other.unitId, striker.unitId, stunned.unitId }, bs.unitTurnOrder);
		Assert.Equal(2, strike.remainingCooldown);
	}

	[Fact]
	public void AUnitWithoutAnOrderWaitsWhileTimeDamageDrainsItFasterAndFaster()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		// The multiplier is set before the fight so the first drain already uses it.
		sim.rules.healthDrainPerSecondMultiplier = 2f;
		ToFight();
		BattleUnitSerializable waiting = Unit(0);
		TickUntil(() => bs.levelPhase == BattleSerializable.LevelPhaseType.Pause);
		float rate = sim.currentHealthDrainPerSecond;
		// With multiplier 2 the rate after the step that entered Pause is 4 + 4 × 20 / 1000 =
		// 4.08, and it keeps rising each step.
		Assert.Equal(4f + 4f * STEP / 1000f, rate, 3);
		for (int i = 0; i < 50; i++)
		{
			sim.Tick(STEP);
		}
		Assert.True(sim.currentHealthDrainPerSecond > rate);
		// Time damage taken equals the health the waiting unit has lost, and the scoreboard holds
		// the same figure.
		Assert.Equal(100f - waiting.health, sim.timeDamageTaken, 3);
		Assert.Equal(sim.timeDamageTaken, bs.scoreboard.unitData[waiting.unitId].timeDamageTaken, 3);
		Assert.Equal(1, bs.turnCounter);
		// 51 drain events: one from the step that entered Pause and one for each of the 50 steps
		// after.
		Assert.Equal(51, events.Count(e => e == "TimeDamageDealt " + waiting.unitId));

		Assert.True(sim.AddToMoveQueue(waiting.unitId, new Move(BattleUnitSerializable.UnitAction.wait, new MoveDirection()), false));
		sim.Tick(STEP);
		Assert.Equal(2, bs.turnCounter);
		// Once a wait ends the turn, the rate is back to the 4.08 of a first step.
		Assert.Equal(rate, sim.currentHealthDrainPerSecond, 3); // the next unit waits, its drain starting afresh
		Assert.True(sim.localActivations[1].healthBefore < 100f);

		BattleUnitSerializable drained = Unit(0);
		// The next unit gets no order, so drain alone kills it; its death ends turn 2 with a
		// tier-three adjustment, and its body stays on its tile.
		TickUntil(() => drained.health <= 0f);
		Assert.Equal(3, bs.turnCounter);
		Assert.Equal(drained.unitId, sim.localActivations[2].unitId);
		Assert.True(sim.GetLastTurnMiniEvents()[0].tierThreeAdjustments.ContainsKey(drained.unitId));
		Assert.Equal(2, drained.serverDeathTurn);
		Assert.Equal(BattleRules.Tile(drained), drained.bodyTile);
	}

	[Fact]
	public void AGhostStepsOneTileOntoTheMapAtItsTurn()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		ToFight();
		BattleUnitSerializable ghost = Unit(0);
		HexCoordinates body = BattleRules.Tile(ghost);
		// Kills the unit outright, outside any turn, to make it a ghost.
		BattleRules.Kill(bs, ghost, -1, new MiniEvent());
		Assert.True(bs.IsGhost(ghost));
		Assert.False(bs.IsGhost(Unit(1)));
		HexCoordinates next = HexCoordinates.GetNeighborCoords(body, DirectionUtility.sideHexagonDirections.northWest);
		// Falls back to the opposite side when the north-west neighbour is off the map.
		if (!sim.map.tiles.ContainsKey(next))
		{
			next = HexCoordinates.GetNeighborCoords(body, DirectionUtility.sideHexagonDirections.southEast);
		}
		Move step = Move.GhostStep(body, next);
		Assert.True(bs.IsGhostStep(body, step));
		// Only a one-tile step counts as a ghost step; two tiles away and a skip are rejected.
		Assert.False(bs.IsGhostStep(body, Move.GhostStep(body, HexCoordinates.GetNeighborCoords(body, DirectionUtility.sideHexagonDirections.east, 2))));
		Assert.False(bs.IsGhostStep(body, Skip(DirectionUtility.sideHexagonDirections.east)));
		Assert.False(sim.AddToMoveQueue(ghost.unitId, Skip(DirectionUtility.sideHexagonDirections.east), false));
		Assert.True(sim.AddToMoveQueue(ghost.unitId, step, false));

		sim.Tick(STEP);
		Assert.Equal(new[] { next.X, next.Z }, new[] { ghost.gridX, ghost.gridZ });
		// The ghost moves but its body tile stays where it died.
		Assert.Equal(body, ghost.BodyTile());
		Assert.True(sim.localActivations[1].ghost);
		Assert.Contains("GhostMoved " + ghost.unitId, events);
		Assert.Null(ghost.premove);
	}

	[Fact]
	public void RollbackRestoresTheSameStateAndReplaysToTheSameResult()
	{
		NewBattle(BattleLogs.Create(logDir, "game", false, false, false, false));
		BattleSerializable bs = sim.battleData;
		ToFight();
		foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
		{
			sim.AddToMoveQueue(unit.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false);
		}
		// Reaches a Pause in turn 5 and then goes 37 steps further into it, so the rollback must
		// replay a partly elapsed window too.
		TickUntil(() => bs.turnCounter == 5 && bs.levelPhase == BattleSerializable.LevelPhaseType.Pause);
		for (int i = 0; i < 37; i++)
		{
			sim.Tick(STEP);
		}
		// Snapshot of the state and timers to compare after replay.
		string before = bs.ToXML();
		float timer = sim.minimumMoveTimer, drained = sim.timeDamageTaken, rate = sim.currentHealthDrainPerSecond;
		events.Clear();

		// Turn 99 has no saved state, so the rollback fails.
		Assert.False(sim.Rollback(99, true));
		// Fast-forwarding from turn 3 must rebuild exactly the snapshot in the same
		// BattleSerializable object, raising only RolledBack and CaughtUp.
		Assert.True(sim.Rollback(3, true));
		Assert.Same(bs, sim.battleData);
		Assert.Equal(before, bs.ToXML());
		Assert.Equal(new[] { timer, drained, rate }, new[] { sim.minimumMoveTimer, sim.timeDamageTaken, sim.currentHealthDrainPerSecond });
		Assert.Equal(new[] { "RolledBack True", "CaughtUp" }, events);
		Assert.Equal(1, sim.rollbackCount);
		Assert.False(sim.fastForwarding);
		// The rollback saves the pre-rollback state under a name carrying the rollback count.
		Assert.True(File.Exists(Path.Combine(logDir, "game", "states", "4 rollback 1.xml")));

		// Without fast-forward, the state stays at saved turn 4, and the activation for turn 5 is
		// discarded.
		Assert.True(sim.Rollback(4, false));
		Assert.Equal(sim.gameStates[4].ToXML(), bs.ToXML());
		Assert.Equal(4, bs.turnCounter);
		Assert.Contains("StateLoaded", events);
		Assert.DoesNotContain(5, sim.localActivations.Keys);
	}

	[Fact]
	public void AfterARollbackTheViewSeeksTheCurrentWindow()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		ToFight();
		foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
		{
			sim.AddToMoveQueue(unit.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false);
		}
		TickUntil(() => bs.turnCounter == 3);
		for (int i = 0; i < 30; i++)
		{
			sim.Tick(STEP);
		}
		BattleSimulation.RollbackResume resume = null;
		// Captures the resume object that the rollback passes to CaughtUp.
		sim.CaughtUp += caughtUp => resume = caughtUp;
		Assert.True(sim.Rollback(2, true));
		events.Clear();

		float seeked = 0f;
		int endings = 0;
		// Seek replays the elapsed animation time: 30 steps × 20 = 600, with no turn endings and
		// one clock event per step, starting from the full 900 window.
		resume.Seek(() => endings++, step => seeked += step);
		Assert.Equal(30 * STEP, resume.animationElapsed);
		Assert.Equal(resume.animationElapsed, seeked);
		Assert.Equal(0, endings);
		Assert.Equal(30, events.Count(e => e.StartsWith("ClockAdvanced")));
		Assert.Equal("ClockAdvanced 900", events[0]);
	}

	[Fact]
	public void ABattleStateSurvivesSerialization()
	{
		NewBattle();
		BattleSerializable bs = sim.battleData;
		ToFight();
		BattleUnitSerializable owner = Unit(0);
		sim.AddToMoveQueue(owner.unitId, Skip(DirectionUtility.sideHexagonDirections.west), false);
		// Places an ability object on another unit's tile so parent links can be checked after the
		// round trip.
		AbilityObjectSerializable wall = BattleRules.AddObject(bs, owner, AbilityUtility.AbilityEnum.Slam, BattleRules.Tile(Unit(1)), new MiniEvent());
		owner.debuffs[EffectUtility.EffectEnum.Blind] = new List<Effect> { new Effect { effectType = EffectUtility.EffectEnum.Blind, effectId = 1 } };

		// Round trip through XML; re-serialising the copy must give identical text.
		var copy = (BattleSerializable)new BattleSerializable().LoadFromXML(bs.ToXML());
		Assert.Equal(bs.ToXML(), copy.ToXML());
		BattleUnitSerializable copied = copy.battleUnits[owner.unitId];
		// The unit in the unit dictionary and the one in its team's player list must be the same
		// instance, and abilities and objects point back to it.
		Assert.Same(copied, copy.battleTeams.SelectMany(t => t.battlePlayers).SelectMany(p => p.units).Single(u => u.unitId == owner.unitId));
		Assert.Same(copied, copied.abilityTwo.parent);
		Assert.Same(copied, copy.battleObjects[wall.entityId].parent);
		Assert.Equal(owner.premove, copied.premove);
		// Keys are sorted by X × 100 + Z so dictionary order does not affect the comparison.
		Assert.Equal(bs.playerPositions.Keys.OrderBy(k => k.X * 100 + k.Z), copy.playerPositions.Keys.OrderBy(k => k.X * 100 + k.Z));
		Assert.True(copied.debuffs.ContainsKey(EffectUtility.EffectEnum.Blind));
		Assert.True(copy.prepared);
		// Object entity ids are expected to be larger than every unit id.
		Assert.True(wall.entityId > bs.battleUnits.Keys.Max());
	}
}
