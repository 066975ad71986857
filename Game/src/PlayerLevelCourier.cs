/*
 * Routes a player's battle commands to the simulation. Start finds the battle manager and settings
 * by scene object name, and the player controller only if one exists. Each public ability request
 * first moves the controller to the next unit when autoSwitchUnits is on, then calls a protected
 * hook that a subclass implements. The Directly helpers push a move, a premove cancel or a
 * deployment straight into the simulation and report whether it was accepted.
 * SinglePlayerLevelCourier implements every hook by building the matching Move and queuing it
 * locally through those helpers.
 */
using UnityEngine;


public abstract class PlayerLevelCourier : MonoBehaviour
{

  public BattleManager bm;
  public MasterSettings ms;
  public PlayerController pc;
  /*This class is used to send and receive net setData*/
  // Start is called before the first frame update
  public virtual void Start()
  {
    // GameObjects named "LevelManager" and "Settings" must exist, because Find returns null
    // otherwise and GetComponent would then throw. PlayerController is optional, and each later
    // use checks for null.
    bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
    ms = GameObject.Find("Settings").GetComponent<MasterSettings>();
    var player_controller_obj = GameObject.Find("PlayerController");
    if (player_controller_obj != null)
      pc = player_controller_obj.GetComponent<PlayerController>();
  }

  // Update is called once per frame
  public virtual void Update()
  {

  }

  /*IMPLEMENT THIS*/
  protected abstract bool RequestAbilityOneInner(int unitId, MoveDirection moveDirection);
  protected abstract bool RequestAbilityTwoInner(int unitId, MoveDirection moveDirection);
  protected abstract bool RequestAbilityThreeInner(int unitId, MoveDirection moveDirection);
  protected abstract bool RequestAbilityFourInner(int unitId, MoveDirection moveDirection);
  protected abstract bool RequestUltimateInner(int unitId, MoveDirection moveDirection);
  /// <summary>
  /// These are public and called directly, so unlike the wrapped hooks they get no auto-switch
  /// step.
  /// </summary>
  public abstract bool RequestSkipTurn(int unitId);
  public abstract bool RequestGhostStep(int unitId, HexCoordinates to);
  public abstract bool RequestCancelPremove(int unitId);
  public abstract bool RequestFaceDirection(int unitId, DirectionUtility.sideHexagonDirections hexDirection);
  public abstract bool RequestReleaseChannelInner(int unitId);
  public abstract bool RequestDeployUnit(int unitId, HexCoordinates gridPos, DirectionUtility.sideHexagonDirections hexDirection);
  /*IMPLEMENT THIS*/
  public bool DirectlyAddToMoveQueue(int unitId, Move move)
  {
    var bu = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
    // Returns the simulation's own verdict; a refusal is also written to the debug log.
    if (bm.sim.AddToMoveQueue(unitId, move, false))
    {
      return true;
    }
    else
    {
      bm.debugLog.Log("plc.directlyAddToMoveQueue returning false!! PROBABLY A PROBLEM");
      return false;
    }
  }

  public bool DirectlyCancelPremove(int unitId, bool confirmCancel)
  {
    // confirmCancel is passed straight through; the result is whatever the simulation reports.
    if (bm.sim.CancelPremove(unitId, confirmCancel))
    {
      var bu = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
      return true;
    }
    return false;
  }

  public bool DirectlyDeployUnit(int unitId, HexCoordinates gridPos, DirectionUtility.sideHexagonDirections hexDirection)
  {
    // After a successful deployment, selection moves on only if the deployed unit is the selected
    // one. A failed deployment leaves the selection as it was.
    if (bm.sim.DeployUnit(unitId, gridPos, hexDirection))
    {
      if (pc != null && pc.currentUnitId == unitId)
      {
        pc.SwitchNextUnit();
      }
      return true;
    }
    return false;
  }

  /*PUBLIC!! CALL THESE FROM INSTANCES && UI*/
  public void RequestAbilityOne(int unitId, MoveDirection moveDirection)
  {
    // The unit switch happens before the request, which still uses the unitId passed in, so
    // switching never redirects the request. The hook's bool result is not returned.
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    RequestAbilityOneInner(unitId, moveDirection);
  }

  public void RequestAbilityTwo(int unitId, MoveDirection moveDirection)
  {
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    RequestAbilityTwoInner(unitId, moveDirection);
  }

  public void RequestAbilityThree(int unitId, MoveDirection moveDirection)
  {
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    RequestAbilityThreeInner(unitId, moveDirection);
  }

  public void RequestAbilityFour(int unitId, MoveDirection moveDirection)
  {
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    RequestAbilityFourInner(unitId, moveDirection);
  }

  public void RequestUltimate(int unitId, MoveDirection moveDirection)
  {
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    RequestUltimateInner(unitId, moveDirection);
  }

  /*this is just a utility for creating the move, does NOT submit the move to the server*/
  protected Move GhostStep(int unitId, HexCoordinates to)
  {
    //get the current position from bd
    var bu = bm.battleData.battleUnits[unitId];
    // The start tile comes from battleData's gridX/gridZ, not from the unit's transform.
    return Move.GhostStep(new HexCoordinates(bu.gridX, bu.gridZ), to);
  }

  /// <summary>
  /// Unlike the ability requests, this returns the hook's result.
  /// </summary>
  public bool RequestReleaseChannel(int unitId)
  {
    if (pc != null && ms.userSettings.autoSwitchUnits)
      pc.SwitchNextUnitKey();
    return RequestReleaseChannelInner(unitId);
  }
}




public class SinglePlayerLevelCourier : PlayerLevelCourier
{
  protected override bool RequestAbilityOneInner(int unitId, MoveDirection moveDirection)
  {
    // Each ability hook wraps its UnitAction with the caller's direction and queues it.
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.ONE, moveDirection));
  }

  protected override bool RequestAbilityThreeInner(int unitId, MoveDirection moveDirection)
  {
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.THREE, moveDirection));
  }

  protected override bool RequestAbilityTwoInner(int unitId, MoveDirection moveDirection)
  {
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.TWO, moveDirection));
  }

  protected override bool RequestAbilityFourInner(int unitId, MoveDirection moveDirection)
  {
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.FOUR, moveDirection));
  }

  protected override bool RequestUltimateInner(int unitId, MoveDirection moveDirection)
  {
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.ULTIMATE, moveDirection));
  }
  public override bool RequestFaceDirection(int unitId, DirectionUtility.sideHexagonDirections hexDirection)
  {
    // The facing is wrapped in a MoveDirection built from the hex direction.
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.FACE, new MoveDirection(hexDirection)));
  }

  public override bool RequestSkipTurn(int unitId)
  {
    var bu = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
    // A skip is sent as a FACE move toward the unit's currently displayed facing, so the unit
    // turns to where it already looks.
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.FACE, new MoveDirection(bu.entityDisplay.hexDirection)));
  }

  public override bool RequestGhostStep(int unitId, HexCoordinates to)
  {
    return DirectlyAddToMoveQueue(unitId, GhostStep(unitId, to));
  }

  public override bool RequestCancelPremove(int unitId)
  {
    // Always passes confirmCancel as true.
    return DirectlyCancelPremove(unitId, true);
  }

  public override bool RequestReleaseChannelInner(int unitId)
  {
    var bu = bm.battleUnits[unitId].GetComponent<BattleUnitManager>();
    // Releasing a channel is sent as a FORFEIT move that keeps the current displayed facing.
    return DirectlyAddToMoveQueue(unitId, new Move(BattleUnitSerializable.UnitAction.FORFEIT, new MoveDirection(bu.entityDisplay.hexDirection)));
  }

  public override bool RequestDeployUnit(int unitId, HexCoordinates gridPos, DirectionUtility.sideHexagonDirections hexDirection)
  {
    return DirectlyDeployUnit(unitId, gridPos, hexDirection);
  }
}
