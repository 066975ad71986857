/*
 * Drives a server-side battle and handles unit requests from clients and from the server's own
 * bots. Tick advances a frame counter, lets the bots think within a shared time budget, ticks the
 * simulation and then announces deaths. Requests enter through HandleGameMessage, are recorded
 * with the current frame, and are dispatched to handlers that check ownership, apply the change
 * through the simulation, then either broadcast the accepted message with the current turn or send
 * REQUEST_INVALID to the requester alone. Unit activations reach clients through an event
 * subscription made in the constructor.
 */
using System.Collections.Generic;
using System;

public class SaltGameServerHelper
{
	public readonly IGameMessageSender tls;
	public readonly BattleSimulation sim;
	public readonly DebugActions receivedMessages = new DebugActions();
	public readonly List<ServerBot> bots = new List<ServerBot>();
	/// Thinking budget per simulated step, in milliseconds, shared by all bots.
	public float botThinkingMillisecondsPerStep = 6f;
	/// <summary>
	/// Incremented once per Tick and stamped on every recorded request.
	/// </summary>
	public ulong frame;
	/// Rotates which bot goes first each step.
	int firstBot;

	public SaltGameServerHelper(IGameMessageSender tls, BattleSimulation sim)
	{
		this.tls = tls;
		this.sim = sim;
		// From here on, each activation the simulation raises is broadcast to every client.
		sim.TurnActivated += BroadcastActivation;
	}

	public ServerBot AddBot(int playerId, string name, BattleBot brain)
	{
		// Bot seats are created with a null argument; the player id is what ties the bot to its
		// units in GetOwnedUnit.
		TyrantServerClient seat = new TyrantServerClient(null);
		seat.playerId = playerId;
		seat.clientName = name;
		ServerBot bot = new ServerBot(this, seat, brain);
		bots.Add(bot);
		return bot;
	}

	/// Advance the battle by one step. Bots play first, then the simulation
	/// ticks and deaths are announced.
	public void Tick(float milliseconds)
	{
		// Incremented before the bots play, so requests bots make in this step are recorded under
		// the new frame.
		frame++;
		PlayBots(milliseconds);
		try {
			sim.Tick(milliseconds);
		}
		finally {
			// Deaths are announced even if the simulation tick throws; the exception still
			// propagates afterwards.
			CheckForDeath();
		}
	}

	/// One step's thinking, shared round the bots: hurried bots go first,
	/// the rest follow in round robin order.
	void PlayBots(float milliseconds)
	{
		if(bots.Count == 0) return;

		// Advanced before ordering; with three bots, firstBot moving from 0 to 1 gives the order
		// 1, 2, 0, and the next step gives 2, 0, 1.
		firstBot = (firstBot + 1) % bots.Count;
		List<ServerBot> priority = new List<ServerBot>();
		List<ServerBot> others = new List<ServerBot>();
		// Hurried bots are moved to the front, and both groups keep the rotated order.
		for(int counter = 0; counter < bots.Count; counter++) {
			ServerBot bot = bots[(firstBot + counter) % bots.Count];
			(bot.brain.Hurried(sim) ? priority : others).Add(bot);
		}
		priority.AddRange(others);

		float remaining = botThinkingMillisecondsPerStep;
		foreach(ServerBot bot in priority) {
			// Each bot's Play returns the time it used, which is subtracted, so later bots in the
			// order get what is left of the shared budget.
			remaining -= bot.Play(milliseconds, remaining);
		}
	}

	/// Relays each activation the simulation plans to every client.
	void BroadcastActivation(TurnActivation activation)
	{
		GameMessage broadcast = new GameMessage();
		broadcast.battleEvent = BattleConstants.BATTLE_EVENTS.UNIT_ACTIVATED;
		// The unit id is cut to a byte.
		broadcast.id = (byte)activation.unitId;
		broadcast.turnCounter = activation.turn;
		broadcast.contents2 = activation.premove;
		broadcast.floatField = activation.healthBefore;
		// Flags are packed into one int: stunned adds 1 and ghost adds 2, so a stunned ghost sends
		// 3.
		broadcast.intField = (activation.stunned ? 1 : 0)
			| (activation.ghost ? 2 : 0);
		broadcast.message = activation.syncSummary;
		tls.BroadcastToEveryone(new GeneralNetworkingMessage(broadcast));
	}

	/// <summary>
	/// Returns null when the unit id is unknown or the unit belongs to a player other than the
	/// client's.
	/// </summary>
	BattleUnitSerializable GetOwnedUnit(TyrantServerClient c, int unitId)
	{
		BattleUnitSerializable unit;
		if(!sim.battleData.battleUnits.TryGetValue(unitId, out unit)) return null;
		BattlePlayerSerializable player = sim.battleData.GetPlayerFromUnit(unitId);
		if(player == null || player.playerId != c.playerId) return null;
		return unit;
	}

	void RejectRequest(TyrantServerClient c, GameMessage gm)
	{
		GameMessage broadcast = new GameMessage();
		broadcast.battleEvent = BattleConstants.BATTLE_EVENTS.REQUEST_INVALID;
		// The request's id and intField are echoed back so the sender can tell which request
		// failed.
		broadcast.id = gm.id;
		broadcast.intField = gm.intField;
		broadcast.turnCounter = sim.battleData.turnCounter;
		tls.SendTo(new GeneralNetworkingMessage(broadcast), c);
	}

	/// Death announcements, grouped per turn so the deaths of one turn
	/// land in a single message.
	public void CheckForDeath()
	{
		Dictionary<int, List<int>> deadUnitDictionary = new Dictionary<int, List<int>>();

		foreach (KeyValuePair<int, BattleUnitSerializable> unitKeyValue in sim.battleData.battleUnits){

			BattleUnitSerializable unit = unitKeyValue.Value;
			// A positive serverDeathTurn marks a death not yet announced; resetting it to 0 means
			// each death is announced only once.
			if(unit.serverDeathTurn > 0){

				if(!deadUnitDictionary.ContainsKey(unit.serverDeathTurn)) {
					deadUnitDictionary.Add(unit.serverDeathTurn, new List<int>());
				}
				deadUnitDictionary[unit.serverDeathTurn].Add(unit.unitId);
				unit.serverDeathTurn = 0;
			}
		}

		foreach (KeyValuePair<int, List<int>> turnUnitKeyValue in deadUnitDictionary) {
			List<int> turnUnitList = turnUnitKeyValue.Value;

			// Units 4 and 9 dying on turn 12 produce one message "4 9" with turnCounter 12.
			string unitIds = string.Join(" ", turnUnitList.ConvertAll<string>(i => i.ToString()).ToArray());

			GameMessage broadcastMessage = new GameMessage();
			broadcastMessage.battleEvent = BattleConstants.BATTLE_EVENTS.UNIT_DIED;
			broadcastMessage.message = unitIds;
			broadcastMessage.turnCounter = turnUnitKeyValue.Key;
			tls.BroadcastToEveryone(new GeneralNetworkingMessage(broadcastMessage));
		}
	}

	void DeployUnit(TyrantServerClient c, GameMessage gm)
	{
		UnityEngine.Debug.Log("deploying unit " + gm.id);
		BattleUnitSerializable deployer = GetOwnedUnit(c, gm.id);
		if(deployer == null) { RejectRequest(c, gm); return; }

		// The tile comes from contents; only the facing is read from the Move in contents2.
		HexCoordinates tile = (HexCoordinates)gm.contents;
		DirectionUtility.sideHexagonDirections facing = ((Move)gm.contents2).moveDirection.endTileFacing;
		if(tile == null || !sim.DeployUnit(gm.id, tile, facing)) { RejectRequest(c, gm); return; }

		// The incoming message is reused as the broadcast, with the unit's health and the current
		// turn filled in.
		gm.floatField = deployer.health;
		gm.turnCounter = sim.battleData.turnCounter;
		tls.BroadcastToEveryone(new GeneralNetworkingMessage(gm));
	}

	void ClearPremove(TyrantServerClient c, GameMessage gm)
	{
		BattleUnitSerializable unit = GetOwnedUnit(c, gm.id);
		// Succeeds when there is no premove to clear, or when cancelling the existing one
		// succeeds.
		if(unit != null && (unit.premove == null || sim.CancelPremove(gm.id, true))) {
			gm.turnCounter = sim.battleData.turnCounter;
			tls.BroadcastToEveryone(new GeneralNetworkingMessage(gm));
		}
		else {
			RejectRequest(c, gm);
		}
	}

	void UnitAction(TyrantServerClient c, GameMessage gm)
	{
		BattleUnitSerializable unit = GetOwnedUnit(c, gm.id);
		Move move = (Move)gm.contents2;
		bool queued = false;
		if(unit != null && move != null) {
			// idempotent retransmits of a queued move still succeed
			queued = unit.premove != null && unit.premove.Equals(move)
				|| sim.AddToMoveQueue(gm.id, move, false);
			if(!queued) {
				sim.LogDebug("server couldn't queue unit " + gm.id + "'s move " + move
					+ ". PROBABLY A PROBLEM");
			}
		}
		if(queued) {
			gm.floatField = unit.health;
			gm.turnCounter = sim.battleData.turnCounter;
			tls.BroadcastToEveryone(new GeneralNetworkingMessage(gm));
		}
		else {
			RejectRequest(c, gm);
		}
	}

	/// Requests from the server's own bots take the same path as networked ones.
	public void HandleGameMessage(TyrantServerClient c, GameMessage gm)
	{
		DebugAction recordme = new DebugAction();
		recordme.gm = gm;
		recordme.frame = frame;
		recordme.debugActionType = DebugAction.DebugActionType.SERVERMESSAGE;
		receivedMessages.Add(recordme.frame, recordme);

		// Other battle events are recorded above but otherwise ignored.
		switch (gm.battleEvent) {
		case BattleConstants.BATTLE_EVENTS.DEPLOY_UNIT:
			DeployUnit(c, gm);
			break;
		case BattleConstants.BATTLE_EVENTS.CLEAR_PREMOVE:
			ClearPremove(c, gm);
			break;
		case BattleConstants.BATTLE_EVENTS.UNIT_ACTION:
			UnitAction(c, gm);
			break;
		}
	}
}
