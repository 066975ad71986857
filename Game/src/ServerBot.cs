/*
 * Play passes the shared thinking budget to the brain and turns any exception into zero time used.
 * Deploy, Premove and CancelPremove build the same GameMessages a client would send and hand them
 * straight to the server's request handler.
 */
using UnityEngine;

/// A bot playing in a server battle. It has no connection of its own: it
/// acts through the server's message path under its own seat, with the
/// same validation as any client.
public class ServerBot : IBattleBotHands
{
    public readonly TyrantServerClient seat;
    public readonly BattleBot brain;
    readonly SaltGameServerHelper server;
    /// <summary>
    /// Incremented before each premove or cancel request, so the first one is 1; it goes into
    /// intField and comes back in any rejection.
    /// </summary>
    int requestCounter;

    public ServerBot(SaltGameServerHelper server, TyrantServerClient seat, BattleBot brain)
    {
        this.server = server;
        this.seat = seat;
        this.brain = brain;
        // The brain's log output goes into the simulation's debug log.
        brain.log = server.sim.LogDebug;
    }

    public float Play(float milliseconds, float thinkingBudget)
    {
        try {
            return brain.Play(server.sim, this, milliseconds, thinkingBudget);
        }
        catch(System.Exception failure) {
            Debug.LogException(failure);
            server.sim.LogDebug("bot " + seat.clientName + " failed: " + failure);
            // A failing bot uses none of the shared budget, and the step goes on for the other
            // bots.
            return 0f;
        }
    }

    public void Deploy(int unitId, HexCoordinates tile, DirectionUtility.sideHexagonDirections facing)
    {
        GameMessage gm = new GameMessage();
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.DEPLOY_UNIT;
        // The unit id is cut to a byte, as the server expects.
        gm.id = (byte)unitId;
        gm.contents = tile;
        // The server reads the facing back from this Move's direction; a deploy request leaves
        // intField at 0.
        gm.contents2 = new Move(BattleUnitSerializable.UnitAction.Wait, new MoveDirection(facing));
        server.HandleGameMessage(seat, gm);
    }

    public void Premove(int unitId, Move move)
    {
        GameMessage gm = new GameMessage();
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.UNIT_ACTION;
        gm.id = (byte)unitId;
        gm.contents2 = move;
        gm.intField = ++requestCounter;
        server.HandleGameMessage(seat, gm);
    }

    public void CancelPremove(int unitId)
    {
        GameMessage gm = new GameMessage();
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.CLEAR_PREMOVE;
        gm.id = (byte)unitId;
        gm.intField = ++requestCounter;
        server.HandleGameMessage(seat, gm);
    }
}
