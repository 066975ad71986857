/*
 * Replays a recorded game from log files. Start builds the log folder from the loader directory
 * plus the lower-cased game and player names. When trTurnStart is above 1, it scans the recorded
 * frame actions for a starting frame and turn and copies that turn's latest snapshot over
 * init.xml. It then loads the map, game settings and battle, installs the client helper as the
 * courier, and preloads earlier turn snapshots into the simulation. TryHandleDebugAction is then
 * given frame numbers and replays each frame's logged client requests and server messages.
 */
using System;
using System.IO;
using UnityEngine;

public class TestRunner : MonoBehaviour
{
  string frameActionsPath;
  string mapPath;
  string initPath;
  string gameSettingsPath;
  string logLocations;
  TyrantGameAndLobbyClient tlc;
  SaltGameClientHelper clientHelper;
  BattleManager bm;
  HexGrid hg;
  public DebugActions das;

  // Start is called before the first frame update
  public void Start()
  {
    // Example: game name "GameA" and player "P1" give loaderDir/gamea/p1/ with the platform's
    // separator.
    logLocations = MasterSettings.instance.internalSettings.gameEventLoaderDir + Path.DirectorySeparatorChar + MasterSettings.instance.internalSettings.trGameName.ToLower() + Path.DirectorySeparatorChar +
        MasterSettings.instance.internalSettings.trPlayerName.ToLower() + Path.DirectorySeparatorChar;
    frameActionsPath = logLocations + "frame-actions.log";
    mapPath = logLocations + "map.xml";
    initPath = logLocations + "init.xml";
    gameSettingsPath = logLocations + "gameSettings.xml";
    das = DebugActions.Load(frameActionsPath);
    ulong targetIndex = 0;
    int targetTurn = MasterSettings.instance.internalSettings.trTurnStart;
    int lastTurnCounter = 0;
    int requestCount = 0;
    // A start turn of 1 or below skips the scan and uses states/1.xml when it exists.
    if (MasterSettings.instance.internalSettings.trTurnStart > 1)
    {
      bool breaker = false;
      foreach (var step in das.gameSteps)
      {
        foreach (var item in step.Value)
        {
          // Walks frames in order, remembering the last frame where the turn counter changed below
          // the start turn; turnCounter != lastTurnCounter keeps only the first item of each turn.
          if (item.gm.turnCounter < MasterSettings.instance.internalSettings.trTurnStart && item.gm.turnCounter != lastTurnCounter)
          {
            if (item.debugActionType == DebugAction.DebugActionType.SERVERMESSAGE && item.gm.battleEvent == BattleConstants.BATTLE_EVENTS.NONE)
            {
              // This value later seeds clientHelper.peer.requestCounter; it stays 0 if no such
              // message is found.
              requestCount = item.gm.intField;
            }
            lastTurnCounter = item.gm.turnCounter;
            // This points one frame before the step where the turn changed, e.g. a change first
            // seen in frame 120 gives targetIndex 119.
            targetIndex = step.Key - 1;
          }
          else if (item.gm.turnCounter >= MasterSettings.instance.internalSettings.trTurnStart)
          {
            /*we found our target game step!*/
            breaker = true;
            // This only leaves the inner loop; breaker stops the outer one.
            break;
          }
        }
        if (breaker)
        {
          /*we need to comput the game state*/
          targetTurn = lastTurnCounter;

          break;
        }
      }
      var fullStateSnapshotPath = GetLatestFilenameForTurn(targetTurn);
      // When no snapshot exists, init.xml is left as it was.
      if (System.IO.File.Exists(fullStateSnapshotPath))
      {
        File.Copy(fullStateSnapshotPath, initPath, true);
      }
    }
    else
    {
      var path = logLocations + Path.DirectorySeparatorChar + "states" + Path.DirectorySeparatorChar + "1.xml";
      if (System.IO.File.Exists(path))
      {
        File.Copy(path, initPath, true);
      }
    }
    hg = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
    hg.LoadMap(mapPath);
    tlc = TyrantGameAndLobbyClient.instance;
    bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
    /*temporarily forcing this off; we need to be very careful how we init things*/
    tlc.dontInitOrUpdate = true;
    clientHelper = GameObject.Find("ClientHelper").GetComponent<SaltGameClientHelper>();
    // Replayed requests continue from the counter recovered in the scan.
    clientHelper.peer.requestCounter = requestCount;
    tlc.clientHelper = clientHelper;
    var ch = GameObject.Find("PlayerLevelCourier").GetComponent<CourierUnityHolder>();
    clientHelper.tlc = tlc;
    ch.plc = clientHelper;
    var gameSettings = new GameSettings();
    gameSettings = gameSettings.Load(gameSettingsPath);
    GameObject.Find("Settings").GetComponent<MasterSettings>().gameSettings = gameSettings;
    gameSettings.Refreshmaps();
    var sim = bm.EnsureSimulation();
    sim.rules = gameSettings;
    sim.map = hg.map;
    // The battle loads only after the settings, rules and map are in place.
    DebugController.LoadBattle(initPath);
    bm.PreInit();
    bm.frame = targetIndex;

    // Example: 2 players with 3 units each give a lookback of 12, so target turn 20 loads
    // snapshots for turns 8–19. The lower bound is clamped to 1, so target turn 5 loads turns 1–4.
    var simLookBack = gameSettings.players * gameSettings.unitsPerPlayer * 2;
    var computeLookBack = targetTurn - simLookBack;
    if (computeLookBack < 1)
      computeLookBack = 1;
    for (int i = computeLookBack; i < targetTurn; ++i)
    {
      BattleSerializable bs = new BattleSerializable();
      sim.gameStates[i] = bs.Load(GetLatestFilenameForTurn(i));
    }
    sim.LoadState(sim.battleData);
    sim.minimumMoveTimer = 1f;
  }

  /// <summary>
  /// Probes "N.xml", then "N rollback 1.xml", "N rollback 2.xml" and so on, stopping at the first
  /// missing file and returning the last one found. Example: with 7.xml and "7 rollback 1.xml"
  /// present, the rollback file is returned. It returns null if N.xml is absent.
  /// </summary>
  public string GetLatestFilenameForTurn(int turn)
  {
    var count = 0;
    var path = logLocations + Path.DirectorySeparatorChar + "states" + Path.DirectorySeparatorChar + turn + ".xml";
    string lastpath = null;
    while (System.IO.File.Exists(path))
    {
      lastpath = path;
      count += 1;
      path = logLocations + Path.DirectorySeparatorChar + "states" + Path.DirectorySeparatorChar + turn + " rollback " + count + ".xml";
    }
    return lastpath;
  }

  public void TryHandleDebugAction(ulong frame)
  {
    // Frames with no logged actions do nothing.
    if (das.gameSteps.ContainsKey(frame))
    {
      var debugActions = das.gameSteps[frame];
      for (int i = 0; i < debugActions.Count; ++i)
      {
        var item = debugActions[i];
        var message = item.gm;
        if (item.debugActionType == DebugAction.DebugActionType.CLIENTREQUEST)
        {
          /*can emulate in some cases*/
          EmulateRequest(message);
        }
        else if (item.debugActionType == DebugAction.DebugActionType.SERVERMESSAGE)
        {
          //this should be the same, but looks like its better to emulate the request..
          tlc.HandleGameMessage(message);
        }
        else
        {
          // Other action types are skipped.
          continue;
        }
      }
    }
  }

  public void EmulateRequest(GameMessage gm)
  {
    // Events other than these three are ignored.
    switch (gm.battleEvent)
    {
      case BattleConstants.BATTLE_EVENTS.NONE:
        {
          Move m = (Move)gm.contents2;
          // contents2 must hold the Move to queue for unit gm.id.
          clientHelper.RequestQueueAbility(gm.id, m);
          break;
        }
      case BattleConstants.BATTLE_EVENTS.DEPLOY_UNIT:
        {
          HexCoordinates gridPos = (HexCoordinates)gm.contents;
          Move m = (Move)gm.contents2;
          // The position comes from contents and the facing from the logged move's endTileFacing.
          clientHelper.RequestDeployUnit(gm.id, gridPos, m.moveDirection.endTileFacing);
          break;
        }
      case BattleConstants.BATTLE_EVENTS.QUEUE_ABILITY_REJECTED:
        {
          // A logged cancel (CANCEL_PREMOVE, the same value) is replayed as a cancel.
          clientHelper.RequestCancelPremove(gm.id);
          break;
        }
    }
  }
}
