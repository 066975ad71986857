/*
 * Keeps a locally predicted battle simulation in step with the server's messages. Incoming
 * messages enter through HandleGameMessageFirstTime. Server activations and rejections are handled
 * at once; every other event is cached by turn and applied only once the simulation has started
 * that turn, and ReplayServerMessages re-applies the cache after a rollback. Moves and cancels the
 * client sends are numbered and held as pending requests until the server echoes or rejects that
 * number, so a unit's shown premove is its newest unanswered request, else the server-confirmed
 * one. Each local turn activation is checked against the server's activation for that turn, and a
 * mismatch is patched in place, rolled back or logged. OnRoundStarted must run at each round start
 * and OnRolledBack after each rollback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SaltGameClientPeer : IBattleNetPeer
{
    /// <summary>
    /// Held as a delegate, so the sim property below re-reads the current simulation on every
    /// access; the single-instance constructor wraps a fixed simulation in a lambda.
    /// </summary>
    private readonly Func<BattleSimulation> simulation;
    private BattleSimulation sim { get { return simulation(); } }

    /// <summary>
    /// Pre-incremented before each request is recorded, so the first id is 1; RemovePendingRequest
    /// treats an id of 0 or less as "no request".
    /// </summary>
    public int requestCounter;

    /// <summary>
    /// Holds the message with the highest turn seen so far, with ties going to the newest;
    /// LatestServerTurn reports -1 until the first message arrives.
    /// </summary>
    public GameMessage lastServerMessage;
    public int LatestServerTurn { get { return lastServerMessage == null ? -1 : lastServerMessage.turnCounter; } }

    /// <summary>
    /// Messages from turns below this are dropped on arrival; it starts at 0 until OnRoundStarted
    /// sets it.
    /// </summary>
    private int roundStartTurn;
    /// <summary>
    /// Kept in send order, so scanning from the end finds a unit's newest request first.
    /// </summary>
    private List<PendingRequest> pendingRequests = new List<PendingRequest>();
    /// <summary>
    /// One server activation per turn; a second one for the same turn overwrites the first.
    /// </summary>
    private Dictionary<int, GameMessage> serverActivations = new Dictionary<int, GameMessage>();
    /// <summary>
    /// Counts the mismatch rollbacks already done for each turn, which caps them in
    /// RollbackForMismatch.
    /// </summary>
    private Dictionary<int, int> mismatchRollbacks = new Dictionary<int, int>();
    /// <summary>
    /// Per-turn lists in arrival order. A message stays here even after it is applied, so a later
    /// rollback can replay it; lists are only removed by OnRoundStarted.
    /// </summary>
    public Dictionary<int, List<GameMessage>> cachedGameMessages = new Dictionary<int, List<GameMessage>>();

    /// <summary>
    /// Raised with a unit id after its shown premove is recomputed, but not while the simulation is
    /// fast-forwarding.
    /// </summary>
    public event Action<int> PremoveRefreshed;
    public event Action<int> DeployConfirmed;

    public SaltGameClientPeer(BattleSimulation sim) : this(() => sim) { }
    public SaltGameClientPeer(Func<BattleSimulation> simulation)
    {
        this.simulation = simulation;
    }

    public void HandleGameMessageFirstTime(GameMessage gm)
    {
        // This runs before the round filter, so even an ignored stale message still advances
        // LatestServerTurn.
        if (lastServerMessage == null || gm.turnCounter >= lastServerMessage.turnCounter)
            lastServerMessage = gm;

        sim.LogDebug("handling message first time " + gm.ToXML());

        if (gm.turnCounter < roundStartTurn)
        {
            sim.LogDebug("ignoring it: turn " + gm.turnCounter + " was in the round that's over");
            return;
        }

        switch (gm.battleEvent)
        {
            case BattleConstants.BATTLE_EVENTS.SERVER_ACTIVATION:
                HandleServerActivation(gm);
                break;

            case BattleConstants.BATTLE_EVENTS.REQUEST_REJECTED:
                HandleRejectedRequest(gm);
                break;

            default:
                // Cached before deciding whether to apply, so a message applied now is still
                // available to ReplayServerMessages after a rollback.
                if (!cachedGameMessages.ContainsKey(gm.turnCounter))
                    cachedGameMessages.Add(gm.turnCounter, new List<GameMessage>());

                cachedGameMessages[gm.turnCounter].Add(gm);

                if (!HasTurnStarted(gm.turnCounter))
                    sim.LogDebug("procrastinating game message gmTurn: " + gm.turnCounter + " bmTurn: " + sim.battleData.turnCounter);
                else
                    ApplyGameMessage(gm);
                break;
        }
    }

    //the distinction between "this turn has already run" and "we're waiting for this turn to run when we get there"
    private bool HasTurnStarted(int turn)
    {
        // Example: at sim turn 10 with lastReplayedTurn 9, a turn-10 message waits, a turn-9
        // message applies now, and a turn-11 message waits.
        return turn == sim.battleData.turnCounter ? sim.lastReplayedTurn >= turn
                                                  : turn < sim.battleData.turnCounter;
    }

    public void ReplayServerMessages(int fromTurn, int toTurn)
    {
        // Remembers the rollback count so the loop can tell when one of the replayed messages
        // triggered a new rollback.
        int rollbacksBefore = sim.rollbackCount;
        for (int i = fromTurn; i <= toTurn; i++)
            if (cachedGameMessages.TryGetValue(i, out var cache))
            {
                sim.LogDebug("have " + cache.Count + " messages from turn " + i + " to process at the start of turn " + toTurn);
                // Iterates a copy of the list, so changes to the cached list while applying don't
                // disturb this loop.
                foreach (var item in cache.ToArray())
                {
                    ApplyGameMessage(item, true);
                    // Once that happens this call applies nothing more, including later turns in
                    // the range.
                    if (sim.rollbackCount != rollbacksBefore)    //applying a message caused a re-rollback
                        return;
                }
            }
    }

    /// <summary>
    /// Dispatches the cached event types; any other event is ignored here, and isReplay only
    /// affects unit deaths.
    /// </summary>
    private void ApplyGameMessage(GameMessage gm, bool isReplay = false)
    {
        sim.LogDebug((isReplay ? "replaying " : "applying ") + gm.battleEvent + " for unit " + gm.id + " (server turn " + gm.turnCounter + ") on turn " + sim.battleData.turnCounter);
        switch (gm.battleEvent)
        {
            case BattleConstants.BATTLE_EVENTS.UNIT_MOVEMENT:
                ServerGivesUnitAction(gm);
                break;

            case BattleConstants.BATTLE_EVENTS.UNIT_DEPLOYED:
                DeployUnit(gm);
                break;

            case BattleConstants.BATTLE_EVENTS.PREMOVE_CANCELLED:
                // A cancel reuses the premove path with a null move, and intField carries the
                // request id to clear.
                ApplyServerPremove(gm.id, null, gm.turnCounter, gm.intField);
                break;

            case BattleConstants.BATTLE_EVENTS.UNIT_DEATH:
                UnitDeath(gm, isReplay);
                break;
        }
    }

    private void DeployUnit(GameMessage gm)
    {
        // The server's health is only written when the local deploy succeeds, and DeployConfirmed
        // listeners run before it is written.
        if (sim.DeployUnit(gm.id, (HexCoordinates)gm.contents, ((Move)gm.contents2).moveDirection.endTileFacing))
        {
            DeployConfirmed?.Invoke(gm.id);
            sim.battleData.battleUnits[gm.id].health = gm.floatField;
        }
    }

    private class PendingRequest                                        //a move or premove cancel the client is still waiting on
    {
        /// <summary>
        /// Matches the id stamped into the outgoing message's intField, which the server's answer
        /// carries back.
        /// </summary>
        public int requestId;
        public int unitId;
        public Move move;                                               //null means it was a cancel
        public int clientTurn;                                          //the turn the client was applying when it sent it
    }

    private void UnitDeath(GameMessage gm, bool isReplay)
    {
        // The message text is a space-separated list of unit ids; a non-numeric entry makes
        // int.Parse throw.
        List<int> deadFolks = new List<int>(Array.ConvertAll(gm.message.Split(' '), int.Parse));

        if (!isReplay)                  //replayed messages were already pruned when they were first applied
        {
            // Requests for dead units are dropped unless they are ghost moves.
            pendingRequests.RemoveAll(request => deadFolks.Contains(request.unitId) && !Move.IsGhostMove(request.move));
        }

        //a unit we thought was alive died on the server at a turn we already passed
        if (!isReplay && gm.turnCounter < sim.battleData.turnCounter)
            foreach (int id in deadFolks)
                if (sim.battleData.battleUnits[id].health > 0f)
                {
                    sim.LogDebug("unit " + id + " died on turn " + gm.turnCounter + " on the server but is alive here");
                    // Example: at local turn 12, a turn-9 death of unit 4 that still has 30 health
                    // rolls back to turn 9. If the rollback fails, the loop stops and the deaths
                    // are flagged directly below.
                    if (!sim.Rollback(gm.turnCounter, true))
                        break;
                    return;         //the rollback replays the cached messages, this one included
                }

        foreach (int id in deadFolks)
            sim.FlagServerDeath(id);
    }

    private void ServerGivesUnitAction(GameMessage gm)
    {
        ApplyServerPremove(gm.id, (Move)gm.contents2, gm.turnCounter, gm.intField);

        // Health is only adopted when both sides see the unit alive, so this never kills or
        // revives it. Example: local 80, server 70 gives a diff of -10, so health becomes 70 and
        // timeDamageTaken rises by 10.
        if (gm.turnCounter == sim.battleData.turnCounter)   //same-turn echoes can carry new health values
        {
            var bus = sim.battleData.battleUnits[gm.id];
            if (bus.health > 0f && gm.floatField > 0f)
            {
                float healthDiff = gm.floatField - bus.health;
                bus.health = gm.floatField;
                sim.battleData.scoreboard.unitData[gm.id].timeDamageTaken -= healthDiff;
            }
        }
    }

    private void ApplyServerPremove(int unitId, Move move, int serverTurn, int requestId)
    {
        // The request id clears the matching pending request, so the shown premove no longer
        // prefers it.
        RemovePendingRequest(requestId, unitId);
        var bus = sim.battleData.battleUnits[unitId];

        // The first turn at or after serverTurn on which the unit used a premove locally marks
        // where this move was consumed; -1 means it hasn't been used yet.
        int activationTurn = FirstActivationSince(unitId, serverTurn);
        if (activationTurn == -1)
            bus.confirmedPremove = Move.CopyOf(move);   //the unit hasn't acted since the server processed this
        // Saved states are walked in turn order so the loop can stop past the consuming turn.
        var turns = new List<int>(sim.gameStates.Keys);
        turns.Sort();
        foreach (int turn in turns)
        {
            if (turn < serverTurn) continue;
            // Example: serverTurn 5, unit activated at 7, states saved for 4 through 8: states 5,
            // 6 and 7 get the move, 4 and 8 do not, and neither does the current state.
            if (activationTurn != -1 && turn > activationTurn)
                break;

            var saved = sim.gameStates[turn].battleUnits[unitId];
            saved.confirmedPremove = Move.CopyOf(move);
            saved.clientPremove = Move.CopyOf(move);
        }

        RefreshPremove(unitId);
        sim.AddToPastEvents(unitId, move == null ? BattleConstants.BATTLE_EVENTS.PREMOVE_CANCELLED : BattleConstants.BATTLE_EVENTS.UNIT_MOVEMENT, move);
    }

    private void RefreshPremove(int unitId)     //clientPremove is whatever we're still waiting on the server for, else the confirmed premove
    {
        var bus = sim.battleData.battleUnits[unitId];
        var pending = LatestUnusedRequest(unitId);
        bus.clientPremove = pending != null ? Move.CopyOf(pending.move) : Move.CopyOf(bus.confirmedPremove);
        bus.premove = Move.CopyOf(bus.clientPremove);   //the board shows premove, so a rejected request goes back to the server's

        // The unit's premove fields are still updated while fast-forwarding; only the listener
        // call is skipped.
        if (sim.fastForwarding)
            return;

        PremoveRefreshed?.Invoke(unitId);
    }

    private PendingRequest LatestUnusedRequest(int unitId)  //the latest request from a turn with no local activation
    {
        int lastActivation = LastActivation(unitId);

        // Only the unit's newest request decides the result. Example: last activation on turn 8,
        // so a newest request sent on turn 8 gives null while one sent on turn 9 is returned.
        for (int i = pendingRequests.Count - 1; i >= 0; i--)
        {
            var request = pendingRequests[i];
            if (request.unitId != unitId)
                continue;
            if (request.clientTurn <= lastActivation)
                return null;            //this request's action already happened locally. any older ones too
            return request;
        }
        return null;
    }

    private static bool UsedPremove(TurnActivation activation)
    {
        // A premove counts as used only if the unit wasn't stunned and was either alive before
        // acting or a ghost.
        return !activation.stunned && (activation.healthBefore > 0f || activation.ghost);
    }

    private int FirstActivationSince(int unitId, int fromTurn)
    {
        // Returns -1 when the unit has no premove-using activation at or after fromTurn.
        int first = -1;
        foreach (var activation in sim.localActivations.Values)
            if (activation.unitId == unitId && UsedPremove(activation) && activation.turn >= fromTurn && (first == -1 || activation.turn < first))
                first = activation.turn;
        return first;
    }

    private int LastActivation(int unitId)
    {
        // Returns -1 when the unit has never used a premove locally, so every request counts as
        // later than it.
        int last = -1;
        foreach (var activation in sim.localActivations.Values)
            if (activation.unitId == unitId && UsedPremove(activation) && activation.turn > last)
                last = activation.turn;
        return last;
    }


    public bool ApplyPremoveRequest(GameMessage gm)
    {
        var move = (Move) gm.contents2;
        // The move is queued locally first; if that fails, no request id is spent and nothing is
        // recorded as pending.
        if (!sim.AddToMoveQueue(gm.id, move, false))
        {
            sim.LogDebug("plc.directlyAddToMoveQueue returning false!! PROBABLY A PROBLEM");
            return false;
        }

        requestCounter++;
        // The id and current health are written into the outgoing message itself, so the server's
        // echo or rejection can be matched back to this request.
        gm.intField = requestCounter;
        gm.floatField = sim.battleData.battleUnits[gm.id].health;
        AddPendingRequest(requestCounter, gm.id, move);
        return true;
    }
    public bool ApplyCancelRequest(GameMessage gm)
    {
        // A cancel is recorded as a pending request with a null move, and no health is stamped
        // into the message.
        if (!sim.CancelPremove(gm.id, false))
            return false;

        requestCounter++;
        gm.intField = requestCounter;
        AddPendingRequest(requestCounter, gm.id, null);
        return true;
    }

    private void AddPendingRequest(int requestId, int unitId, Move move)
    {
        // clientTurn records the turn the simulation was on when the request was made;
        // LatestUnusedRequest and ShouldAwaitServer compare it with the unit's activations.
        pendingRequests.Add(new PendingRequest
        {
            requestId = requestId,
            unitId = unitId,
            move = Move.CopyOf(move),
            clientTurn = sim.battleData.turnCounter,
        });
    }

    private PendingRequest RemovePendingRequest(int requestId, int unitId)
    {
        // Messages that carry no request id, 0 or less, have nothing to clear.
        if (requestId <= 0)
            return null;
        for (int i = 0; i < pendingRequests.Count; i++)
        {
            var request = pendingRequests[i];
            if (request.requestId == requestId && request.unitId == unitId)   //confirm the request id belongs to the move, just in case
            {
                pendingRequests.RemoveAt(i);
                return request;
            }
        }
        return null;
    }

    private void HandleRejectedRequest(GameMessage gm)
    {
        var rejected = RemovePendingRequest(gm.intField, gm.id);
        // Null also covers requests already cleared by an echo, a unit death or a round start.
        if (rejected == null)           //we already saw the server's answer
            return;
        sim.LogDebug("server rejected request " + rejected.requestId + " for unit " + rejected.unitId + " [" + Move.Describe(rejected.move) + "]");
        // The rejected request is gone, so the shown premove falls back to an older request or the
        // confirmed premove.
        RefreshPremove(rejected.unitId);

        if (rejected.move == null)
            return;

        //we may have already used this rejected premove here before the server answered.
        //look for the first turn we played that way that the server never confirmed
        int badTurn = -1;
        // Turns that already have a server activation are skipped, since VerifyActivation compares
        // those. Example: a request sent on turn 6, used locally on turns 7 and 9, with no server
        // activation yet for either, gives badTurn 7.
        foreach (var activation in sim.localActivations.Values)
            if (activation.unitId == rejected.unitId
                    && activation.turn >= rejected.clientTurn
                    && !serverActivations.ContainsKey(activation.turn)
                    && Move.Same(activation.premove, rejected.move)
                    && (badTurn == -1 || activation.turn < badTurn))
                badTurn = activation.turn;

        if (badTurn != -1)
        {
            sim.LogDebug("unit " + rejected.unitId + " already acted with the rejected move on turn " + badTurn + ", rolling back");
            sim.Rollback(badTurn, true);
        }
    }


    private void HandleServerActivation(GameMessage gm)
    {
        serverActivations[gm.turnCounter] = gm;

        // Whichever of the local and server activations arrives second triggers the comparison.
        if (sim.localActivations.TryGetValue(gm.turnCounter, out var local))
            VerifyActivation(local, gm, allowRollback: true);
        else if (gm.turnCounter == sim.battleData.turnCounter && sim.battleData.levelPhase == BattleSerializable.LevelPhaseType.PAUSED_FOR_INPUT)
            ApplyServerActivation(gm.turnCounter, sim.ActiveUnit);          //we're the one holding everything up
    }

    public bool ApplyServerActivation(int turn, BattleUnitSerializable bus)
    {
        // Fails if no server activation for this turn has arrived or it belongs to another unit,
        // so the caller must handle that case.
        if (!serverActivations.TryGetValue(turn, out var gm) || gm.id != bus.unitId)
            return false;

        var move = (Move)gm.contents2;
        if (!Move.Same(bus.premove, move))
            sim.LogDebug("turn " + turn + ": unit " + bus.unitId + " takes the server's premove [" + Move.Describe(move) + "] over [" + Move.Describe(bus.premove) + "]");
        // Only the confirmed and client premoves are overwritten here; bus.premove is left as it
        // is.
        bus.confirmedPremove = Move.CopyOf(move);
        bus.clientPremove = Move.CopyOf(move);

        //if the unit's latest request differs from the move the server used on this turn, it stays unanswered past this turn
        PendingRequest latest = null;
        for (int i = pendingRequests.Count - 1; i >= 0 && latest == null; i--)
            if (pendingRequests[i].unitId == bus.unitId)
                latest = pendingRequests[i];
        if (latest != null && latest.clientTurn <= turn && !Move.Same(latest.move, move))
            latest.clientTurn = turn + 1;

        // Bit value 1 of intField flags a stunned activation and bit value 2 a ghost, as
        // VerifyActivation reads them.
        bool stunned = (gm.intField & 1) != 0;
        if (bus.isStunned != stunned)
        {
            LogDesync(turn, "unit " + bus.unitId + " stunned: " + bus.isStunned + " here, " + stunned + " on the server");
            bus.isStunned = stunned;
        }

        if (bus.health > 0f && gm.floatField > 0f && bus.health != gm.floatField)
        {
            float healthDiff = gm.floatField - bus.health;
            bus.health = gm.floatField;
            // Higher server health lowers timeDamageTaken by the same amount, and lower health
            // raises it.
            sim.battleData.scoreboard.unitData[bus.unitId].timeDamageTaken -= healthDiff;
        }

        return true;
    }

    public bool ShouldAwaitServer(int turn, BattleUnitSerializable bus)
    {
        // Nothing to wait for if the server's action for this turn is already here or the unit is
        // stunned.
        if (serverActivations.ContainsKey(turn) || bus.isStunned)
            return false;
        // An alive unit with no confirmed premove and no channeled ability has nothing the server
        // could override.
        if (bus.confirmedPremove == null && bus.currentlyChanneledAbility() == null && bus.health > 0f)
            return false;

        int lastActivation = LastActivation(bus.unitId);
        // Only requests sent after the unit's last premove-using activation count, and only those
        // that differ from what the client would run.
        foreach (var request in pendingRequests)
            if (request.unitId == bus.unitId && request.clientTurn > lastActivation && !Move.Same(request.move, bus.confirmedPremove))
                return true;        //the server may fill in a different action than the one the client would run
        return false;
    }


    public void OnLocalActivation(TurnActivation activation)
    {
        // When the server's activation arrived first, the check happens now, but any mismatch is
        // only logged, never rolled back.
        if (serverActivations.TryGetValue(activation.turn, out var gm))
            VerifyActivation(activation, gm, allowRollback: false);
    }

    private void VerifyActivation(TurnActivation local, GameMessage server, bool allowRollback)
    {
        // The flag makes each activation be verified only once, whichever side arrives second.
        if (local.verified)
            return;
        local.verified = true;

        int turn = local.turn;
        if (local.unitId != server.id)
        {
            LogDesync(turn, "unit " + local.unitId + " acted here, unit " + server.id + " on the server");
            return;
        }

        // A stun mismatch is only logged; the check goes on.
        bool serverStunned = (server.intField & 1) != 0;
        if (local.stunned != serverStunned)
            LogDesync(turn, "unit " + local.unitId + " stunned: " + local.stunned + " here, " + serverStunned + " on the server");

        bool serverGhost = (server.intField & 2) != 0;
        if (local.ghost != serverGhost)
        {
            RollbackForMismatch(turn, allowRollback, "unit " + local.unitId + (local.ghost ? " was a ghost here and alive on the server"
                                                                                            : " was alive here and a ghost on the server"));
            return;
        }

        var serverMove = (Move)server.contents2;
        // Moves are not compared when both sides were stunned.
        if (!(local.stunned && serverStunned) && !Move.Same(local.premove, serverMove))
        {
            RollbackForMismatch(turn, allowRollback, "unit " + local.unitId + " acted with [" + Move.Describe(local.premove) + "], the server with [" + Move.Describe(serverMove) + "]");
            return;
        }

        if (local.ghost)
        {
            // A ghost's summary is compared with no health correction, since its health isn't
            // checked.
            CompareSyncSummaries(turn, local.syncSummary, server.message, local.unitId, 0f);
            return;
        }

        if (local.healthBefore <= 0f)
        {
            LogDesync(turn, "unit " + local.unitId + " was dead here when it acted on the server");
            return;
        }

        // Example: local health 50 before acting and server 45 gives -5, which is patched in place
        // unless it would change whether the unit is alive in any state.
        float healthDiff = server.floatField - local.healthBefore;
        if (healthDiff != 0f && !CorrectHealth(turn, local.unitId, healthDiff))
        {
            RollbackForMismatch(turn, allowRollback, "unit " + local.unitId + " acted with " + local.healthBefore + " health, " + server.floatField + " on the server");
            return;
        }

        CompareSyncSummaries(turn, local.syncSummary, server.message, local.unitId, healthDiff);
    }

    //patches the unit's health in the current state and every later saved state
    private bool CorrectHealth(int turn, int unitId, float healthDiff)
    {
        //a diff that would change whether the unit is alive in any of them can't be patched in place
        var lines = new List<BattleSerializable> { sim.battleData };
        // Only states saved after this turn are patched, along with the live state.
        foreach (var saved in sim.gameStates)
            if (saved.Key > turn)
                lines.Add(saved.Value);
        foreach (var line in lines)
        {
            float health = line.battleUnits[unitId].health;
            // Example: health 5 with a diff of -10 flips from alive to dead, so nothing is patched
            // and the caller rolls back instead.
            if (health > 0f != health + healthDiff > 0f)
                return false;
        }

        foreach (var line in lines)
        {
            var unit = line.battleUnits[unitId];
            // Dead units are skipped here too, since the check above ensured no live unit crosses
            // zero.
            if (unit.health <= 0f)      //it was already dead in this line
                continue;
            unit.health += healthDiff;
            // A health gain lowers the recorded damage taken, matching the diff.
            line.scoreboard.unitData[unitId].timeDamageTaken -= healthDiff;
        }

        foreach (var activation in sim.localActivations.Values)
        {
            // Later activations by any unit get their summaries shifted, but only this unit's own
            // activations get healthBefore changed.
            if (activation.turn <= turn)
                continue;
            if (activation.unitId == unitId && activation.healthBefore > 0f)
                activation.healthBefore += healthDiff;
            //the damage also lands in the summaries of later actions, so they're corrected the same way
            activation.syncSummary = ShiftSyncSummaryHealth(activation.syncSummary, unitId, healthDiff);
        }
        return true;
    }

    private static string ShiftSyncSummaryHealth(string summary, int unitId, float healthDiff)
    {
        if (string.IsNullOrEmpty(summary))
            return summary;

        string id = unitId.ToString(CultureInfo.InvariantCulture);
        // Entries are split on ';' and fields on ':', with the unit id first and health second;
        // entries with fewer than five fields are left alone.
        string[] entries = summary.Split(';');
        for (int i = 0; i < entries.Length; i++)
        {
            string[] parts = entries[i].Split(':');
            if (parts.Length < 5 || parts[0] != id)
                continue;
            float health = float.Parse(parts[1], CultureInfo.InvariantCulture);
            if (health <= 0f)   //dead units stay dead
                continue;
            // The "R" format keeps the float round-trippable. Example: "4:50:1:2:3" with a diff of
            // -10 becomes "4:40:1:2:3".
            parts[1] = (health + healthDiff).ToString("R", CultureInfo.InvariantCulture);
            entries[i] = string.Join(":", parts);
        }
        return string.Join(";", entries);
    }

    private void RollbackForMismatch(int turn, bool allowRollback, string reason)
    {
        // A missing entry yields 0 attempts. Example: the first two mismatches on a turn each roll
        // back, and the third is only logged.
        mismatchRollbacks.TryGetValue(turn, out int attempts);
        if (!allowRollback || attempts >= 2)
        {
            LogDesync(turn, reason);
            return;
        }

        mismatchRollbacks[turn] = attempts + 1;
        sim.LogDebug("turn " + turn + ": " + reason + ", rolling back");
        sim.Rollback(turn, true);
    }

    private void CompareSyncSummaries(int turn, string localSummary, string serverSummary, int actingUnitId, float actingHealthDiff)
    {
        //an empty message comes from an old server
        if (string.IsNullOrEmpty(localSummary) || string.IsNullOrEmpty(serverSummary) || localSummary == serverSummary)
            return;
        try
        {
            var local = ParseSyncSummary(localSummary);
            var server = ParseSyncSummary(serverSummary);
            var mismatches = new List<string>();
            // Only units in the server summary are checked, so a unit present only here isn't
            // reported.
            foreach (var entry in server)
            {
                var other = entry.Value;
                if (!local.TryGetValue(entry.Key, out float[] mine))
                {
                    mismatches.Add("unit " + entry.Key + " missing here");
                    continue;
                }
                // Health must match within 0.01 or be dead on both sides, while the other three
                // values must match exactly.
                float myHealth = mine[0];
                if (entry.Key == actingUnitId && myHealth > 0f)
                    myHealth += actingHealthDiff;   //the correction was already applied, so don't flag it. the dead stay dead
                //small roundoff differences and dead units on both sides aren't mismatches
                if (!(Mathf.Abs(myHealth - other[0]) < 0.01f || ((myHealth <= 0f) && (other[0] <= 0f)))
                        || mine[1] != other[1] || mine[2] != other[2] || mine[3] != other[3])
                    mismatches.Add("unit " + entry.Key + " here " + DescribeSyncEntry(mine) + ", server " + DescribeSyncEntry(other));
            }
            if (mismatches.Count > 0)
                LogDesync(turn, "after the action: " + string.Join("; ", mismatches.ToArray()));
        }
        catch (Exception e)
        {
            // Parse errors from either summary end the comparison with a log line rather than an
            // exception.
            sim.LogDebug("couldn't compare sync summaries for turn " + turn + ": " + e.Message);
        }
    }

    private static Dictionary<int, float[]> ParseSyncSummary(string summary)
    {
        var units = new Dictionary<int, float[]>();
        // Each entry needs an id followed by at least four values; fewer fields throw, and extra
        // fields are ignored. A repeated id keeps its last entry.
        foreach (string entry in summary.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split(':');
            var values = new float[4];
            for (int j = 0; j < 4; j++)
                values[j] = float.Parse(parts[j + 1], CultureInfo.InvariantCulture);
            units[int.Parse(parts[0], CultureInfo.InvariantCulture)] = values;
        }
        return units;
    }

    private static string DescribeSyncEntry(float[] values)
    {
        return "health " + values[0].ToString("0.###", CultureInfo.InvariantCulture) + " at (" + values[1] + "," + values[2] + ") facing " + values[3];
    }

    private void LogDesync(int turn, string details)
    {
        // Sent both to the simulation's own log and to Unity's console as a warning.
        string text = "DESYNC turn " + turn + ": " + details;
        sim.LogDebug(text);
        Debug.LogWarning(text);
    }


    public void OnRoundStarted(int firstTurn)
    {
        roundStartTurn = firstTurn;

        int dropped = 0;
        // Keys are copied to a list first, since the dictionary is changed inside the loop.
        foreach (var turn in new List<int>(cachedGameMessages.Keys))    //last round's cache is never replayed again
        {
            if (turn < firstTurn)
            {
                dropped += cachedGameMessages[turn].Count;
                cachedGameMessages.Remove(turn);
            }
        }
        foreach (var turn in new List<int>(serverActivations.Keys))
            if (turn < firstTurn)
                serverActivations.Remove(turn);

        sim.LogDebug("round starting on turn " + firstTurn + ": dropping " + dropped + " server messages and " + pendingRequests.Count + " unanswered requests from the last round");
        // All pending requests are dropped, whatever turn they were sent on.
        pendingRequests.Clear();
    }

    public void OnRolledBack()
    {
        // Each unit with a pending request is refreshed once, recomputing its shown premove from
        // the remaining requests and its restored confirmed premove; units with no pending
        // requests are left as restored.
        var refreshed = new List<int>();
        foreach (var request in pendingRequests)
            if (!refreshed.Contains(request.unitId))
                refreshed.Add(request.unitId);
        foreach (var unitId in refreshed)
            RefreshPremove(unitId);
    }
}
