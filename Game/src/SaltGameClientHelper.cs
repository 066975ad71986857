using UnityEngine;

public class SaltGameClientHelper : PlayerLevelCourier
{
    public TyrantGameAndLobbyClient tlc;

    
    ///<summary>applies requested premoves, cancels and deploys locally; created on first use</summary>
    private SaltGameClientPeer _peer;

    public SaltGameClientPeer peer
    {
        get
        {
            if (_peer == null)
            {
                // The simulation is fetched through a lambda, so the peer always sees bm.sim as it
                // is now, not as it was when created.
                _peer = new SaltGameClientPeer(() => bm.sim);
                _peer.PremoveRefreshed += ShowPremove;
                _peer.DeployConfirmed += OnDeployConfirmed;
            }
            return _peer;
        }
    }

    public SaltGameClientHelper(TyrantGameAndLobbyClient tlc)
    {
        this.tlc = tlc;
    }
    public SaltGameClientHelper()
    {

    }

    public override void Start()
    {
        base.Start();
        bm.networkClient = this;
    }

    ///<summary>runs Start() if it hasn't run yet, for messages that arrive before it</summary>
    public void EnsureStarted()
    {
        // bm is set by base.Start, so null means Start hasn't run yet.
        if (bm == null) Start();
    }

    ///<summary>hands a game message to the peer, starting this first if needed</summary>
    public void HandleGameMessageFirstTime(GameMessage gm)
    {
        EnsureStarted();
        peer.HandleGameMessageFirstTime(gm);
    }

    ///<summary>a requested premove shown on the board: on the unit itself for this player's own units, otherwise through the battle's premove preview</summary>
    private void ShowPremove(int unitId)
    {
        BattleUnitManager unit = bm.getBattleUnitManager(unitId);
        // pc can be null, and then every unit, own ones included, goes through the battle preview.
        if (pc != null && unit.battlePlayer.playerId == pc.playerId)
            unit.ShowPremove(bm.grid, bm);
        else
            bm.RefreshPremovePreview(unitId);
    }

    private void OnDeployConfirmed(int unitId)
    {
        if (pc != null && pc.currentUnitId == unitId) pc.SwitchNextUnit();
    }

    ///<summary>wraps one move up as a player action message, records it for the debug runner, applies it through the peer
    ///and sends it to the server if the peer accepted it</summary>
    public void RequestQueueAbility(int unitId, Move move)
    {
        GameMessage gm = new GameMessage();
        gm.contents2 = move;
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.PLAYERACTION;
        // The unit id is cast to a byte, so ids above 255 wrap around.
        gm.id = (byte)unitId;
        gm.turnCounter = bm.battleData.turnCounter;
        GeneralNetworkingMessage gnm = new GeneralNetworkingMessage(gm);

        // Recorded before the peer's check, so the debug runner also keeps rejected requests.
        AddToDebugRunner(gm);

        // Sent only if the peer applied it locally first, so the server gets only requests that
        // were accepted locally.
        if (peer.ApplyPremoveRequest(gm))
        {
            tlc.Send(gnm);
        }
    }

    protected override bool RequestAbilityOneInner(int unitId, MoveDirection moveDirection)
    {
        Move move = new Move(BattleUnitSerializable.UnitAction.AbilityOne, moveDirection);
        RequestQueueAbility(unitId, move);
        return true;
    }
    protected override bool RequestAbilityTwoInner(int unitId, MoveDirection moveDirection)
    {
        Move move = new Move(BattleUnitSerializable.UnitAction.AbilityTwo, moveDirection);
        RequestQueueAbility(unitId, move);
        return true;
    }
    
    protected override bool RequestAbilityThreeInner(int unitId, MoveDirection moveDirection)
    {
        Move move = new Move(BattleUnitSerializable.UnitAction.AbilityThree, moveDirection);
        RequestQueueAbility(unitId, move);
        return true;
    }

    protected override bool RequestAbilityFourInner(int unitId, MoveDirection moveDirection)
    {
        Move move = new Move(BattleUnitSerializable.UnitAction.AbilityFour, moveDirection);
        RequestQueueAbility(unitId, move);
        return true;
    }

    protected override bool RequestUltimateInner(int unitId, MoveDirection moveDirection)
    {
        Move move = new Move(BattleUnitSerializable.UnitAction.Ultimate, moveDirection);
        RequestQueueAbility(unitId, move);
        return true;
    }

    public override bool RequestSkipTurn(int unitId)
    {
        BattleUnitManager unit = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
        // A skip keeps the unit's current facing.
        Move move = new Move(BattleUnitSerializable.UnitAction.Skip, 
        new MoveDirection(unit.entityDisplay.hexDirection));
        RequestQueueAbility(unitId, move);
        return true;
    }

    /// <summary>
    /// glide one step to an adjacent tile
    /// </summary>
    public override bool RequestGhostStep(int unitId, HexCoordinates to)
    {
        RequestQueueAbility(unitId, GhostStep(unitId, to));
        return true;
    }

    public override bool RequestCancelPremove(int unitId)
    {
        GameMessage gm = new GameMessage();
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.CANCEL_PREMOVE;
        gm.id = (byte)unitId;
        gm.turnCounter = bm.battleData.turnCounter;

        AddToDebugRunner(gm);

        // A cancel the peer turns down is still recorded above but never sent.
        if(peer.ApplyCancelRequest(gm))
        {
            tlc.Send(new GeneralNetworkingMessage(gm));
        }
        else
        {
            Debug.Log("aint sending SHIT");
        }
        

        return true;
    }

    public override bool RequestFaceDirection(int unitId, DirectionUtility.sideHexagonDirections hexDirection)
    {
        // Turning is sent as a skip with a new facing.
        Move move = new Move(BattleUnitSerializable.UnitAction.Skip,
        new MoveDirection(hexDirection));
        RequestQueueAbility(unitId, move);
        return true;
    }

    ///<summary>ends the unit's channel early, facing the way it faces now</summary>
    public override bool RequestReleaseChannelInner(int unitId)
    {
        BattleUnitManager unit = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
        Move move = new Move(BattleUnitSerializable.UnitAction.ReleaseChannel,
            new MoveDirection(unit.entityDisplay.hexDirection));
        RequestQueueAbility(unitId, move);
        return true;
    }

    void AddToDebugRunner(GameMessage gm)
    {
        //if we're using the debug runner, make sure to record this to it
        GameObject debugRunner = GameObject.Find("DebugMultiplayer");
        if (debugRunner != null)
        {
            DebugActionSaver saver = debugRunner.GetComponent<DebugActionSaver>();

            DebugAction da = new DebugAction();
            da.gm = gm;
            da.frame = BattleManager._instance.frame;
            da.debugActionType = DebugAction.DebugActionType.CLIENTREQUEST;
            saver.AddDebugAction(da.frame, da);
            bm.debugLog.Log("client requesting " + gm.ToXML() + " on frame " + bm.frame.ToString());
        }
    }


    //basically the same as using a move ability, so add it as an event
    public override bool RequestDeployUnit(int unitId, HexCoordinates gridPos, DirectionUtility.sideHexagonDirections hexDirection)
    {
        //send to everyone to do a simulation on frame 0 (to make sure everyone is in sync and based from frame 0)
        GameMessage gm = new GameMessage();
        gm.battleEvent = BattleConstants.BATTLE_EVENTS.DEPLOY;
        Move move = new Move();
        move.moveDirection.endTileFacing = hexDirection;
        gm.id = (byte)unitId;
        gm.contents = gridPos;
        gm.contents2 = move;

        // Deploys are sent without a peer check and without a turn counter, unlike queued moves.
        tlc.Send(new GeneralNetworkingMessage(gm));

        AddToDebugRunner(gm);

        return true;
    }

}
