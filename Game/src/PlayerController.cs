/*
 * Drives the local player's side of a hex-grid battle. Each frame, Update picks a flow by the
 * battle's level phase (deployment, countdown, battle or end screen), and that flow turns keyboard
 * and mouse input into requests on plc. The controller tracks one selected unit through
 * currentUnitId and its manager bum, plus an ability slot whose range tiles PrepareMove draws;
 * that drawing is checked again after each executed action. Fog of war is handled by
 * RefreshVisibleTiles, which toggles one fog object per grid cell and shows or hides units and map
 * objects by team vision. Setup order is Awake, then PreInit to find scene objects and build the
 * fog, then Init or SoftInit to bind a unit; most methods assume battleManager and bum are already
 * set. Selected units that are ghosts take a separate one-step aiming and input path.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour, IBattleComponent{
    /// <summary>
    /// Holds the first controller to wake; a later duplicate destroys its own game object in Awake.
    /// </summary>
    public static PlayerController _instance;
    /// <summary>
    /// The scoreboard and escape menu are found in Awake by scene path, so they exist before
    /// PreInit runs.
    /// </summary>
    public ScoreboardManager scoreboardManager;
    public EscapeMenu escapeMenuManager;
    public MasterSettings masterSettings;
    /// <summary>
    /// BattleFlow and DeploymentFlow check this before handling clicks and keys, and Update checks
    /// it before scrolling. When it is false, those flows skip input and then set it back to true,
    /// so input is held off for a single frame.
    /// </summary>
    public bool handleInputThisFrame;
    public HashSet<HexCoordinates> maskedTiles;

    /// <summary>
    /// Last turnCounter seen by BattleFlow. A different value triggers one vision refresh per new
    /// turn.
    /// </summary>
    private int turn;

    /// <summary>
    /// Resolved on every read from the selected unit, so it needs bum to be set.
    /// </summary>
    public TeamUtility.TeamType myTeam {
        get {
            return battleManager.battleData.GetTeamFromUnit(bum.battleUnit);
        }
    }
    PlayerLevelCourier plc;
    /// <summary>
    /// Set in PreInit. Nearly every method reads battleData through it, so none of them can run
    /// before PreInit.
    /// </summary>
    public BattleManager battleManager;

    public Dictionary<HexCoordinates, int> validCastTiles;

    /// <summary>
    /// Ghost preview of the unit being placed. DeploymentFlow creates it; CountdownFlow and
    /// RefreshUI destroy it.
    /// </summary>
    public GameObject deployGhost;
    private HexGrid grid;
    private BattleCursorManager cursorManager;
    public HashSet<HexCoordinates> visibleTiles;
    public GameObject bigLettersBox;
    private GameObject myUnitCursor;

    //using the ability spot system
    public BattleUnitSerializable.UnitAction currentAbilitySpot = BattleUnitSerializable.UnitAction.wait;
    public BattleUnitSerializable.UnitAction lastAbilitySpot = BattleUnitSerializable.UnitAction.wait;
    /// <summary>
    /// preparedFrom, preparedMinRange, preparedMaxRange and preparedRecast are a snapshot taken
    /// when PrepareMove draws range tiles. RefreshAbilityPreviewIfOutdated compares them with the
    /// live unit and ability to decide whether the tiles must be redrawn.
    /// </summary>
    private HexCoordinates preparedFrom;
    private int preparedMinRange;
    private int preparedMaxRange;
    private bool preparedRecast;
    /// <summary>
    /// Set by OnActionExecuted and consumed at the start of the next Update, so any number of
    /// executed actions within one frame cause a single preview check.
    /// </summary>
    private bool actionSinceLastFrame;

    //For animations, etc
    public AnimationType lastAnimationState;

    /// <summary>
    /// playerId keys battleManager.battlePlayers; currentUnitId is a unit id, not a list position,
    /// and keys battleManager.battleUnits.
    /// </summary>
    public int playerId;
    public int currentUnitId;

    /// <summary>
    /// Manager of the selected unit. SoftInit, SwitchActiveUnitByUnitId and AfterRefreshBattle keep
    /// it in step with currentUnitId.
    /// </summary>
    public BattleUnitManager bum;
    private GameObject fogPrefab;
    /// <summary>
    /// One fog object per grid cell, created in PreInit. RefreshVisibleTiles and ShowEverything
    /// index it by every key of grid.cells, so it must hold all of them.
    /// </summary>
    public Dictionary<HexCoordinates, GameObject> fogObjects;
    public FogVeil fogVeil;
    /// <summary>
    /// healthJuice is scaled in LateUpdate and tinted in RefreshUI.
    /// </summary>
    private UnityEngine.UI.Image healthJuice;
    private UnityEngine.UI.Image unitImage;

    public void Awake()
    {
        // Will eventually get rid of this BS singleton
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        // PreInit fills fogObjects and instantiates fogPrefab, so Awake must run before PreInit.
        this.visibleTiles = new HashSet<HexCoordinates>();
        this.fogObjects = new Dictionary<HexCoordinates, GameObject>();
        fogPrefab = Resources.Load("Prefab/Particles/Fog") as GameObject;
        scoreboardManager = GameObject.Find("UIManager/UICanvas/Scoreboard").GetComponent<ScoreboardManager>();
        escapeMenuManager = GameObject.Find("UIManager/UICanvas/EscapeMenu").GetComponent<EscapeMenu>();
    }

    // Make everything visible
    public void ShowEverything()
    {
        // Units
        foreach (var kvp in battleManager.battleData.playerPositions)
        {
            // playerPositions maps a tile to the ids standing on it; every unit on every tile is
            // shown, whatever its team.
            foreach (var unitId in kvp.Value)
            {
                battleManager.ShowUnit(unitId);
            }
        }

        // Objects
        foreach (var kvp in battleManager.battleData.objectPositions)
        {
            foreach (var objectId in kvp.Value)
            {
                battleManager.ShowMapObject(objectId);
            }
        }

        // Vision
        foreach (var kvp in grid.cells)
        {
            // Every grid cell is added to visibleTiles and its fog object is turned off.
            visibleTiles.Add(kvp.Key);
            fogObjects[kvp.Key].gameObject.SetActive(false);
        }

        // fogVeil is null until PreInit assigns or creates one.
        if (this.fogVeil != null)
        {
            this.fogVeil.Hide();
        }
    }

    // Gets all tiles currently in vision, given what is up
    public List<HexCoordinates> GetPotentialVisionTiles(BattleUnitSerializable bus)
    {
        List<HexCoordinates> vis = new List<HexCoordinates>();
        bool blind = bus.debuffs.ContainsKey(EffectUtility.EffectEnum.Blind);
        HexCoordinates unitPosition = new HexCoordinates(bus.gridX, bus.gridZ);
        // Normally the vision circle sits visionCircleOffset tiles ahead of the unit along its
        // facing.
        HexCoordinates visCenter = HexCoordinates.GetNeighborCoords(unitPosition, bus.hexDirection, bus.visionCircleOffset);
        int arc = 360;
        int radius = bus.visionCircleRadius;
        // Blind pulls the circle back onto the unit and shrinks it to radius 1. A unit whose
        // vision was offset forward also gets a 180-degree arc instead of the full 360.
        if (blind)
        {
            visCenter = unitPosition;
            if (bus.visionCircleOffset != 0)
            {
                arc = 180;
            }
            radius = 1;
        }

        List<HexCoordinates> coordList = AbilityUtility.GetAoeCoords(battleManager.battleData, visCenter, arc, radius, bus.hexDirection, 1, 99, false);

        coordList.Add(visCenter);
        // Need to take into account blind, vision offset, etc etc
        return vis;
    }

    // Refreshes vision tiles.
    public void RefreshVisibleTiles()
    {
        // With fog of war off, nothing here is recomputed, and units, objects and fog objects keep
        // their current state.
        if (!masterSettings.gameSettings.fogOfWar) return;

        bool ownTeamDead = false;
        // Finds this player's team among battleTeams. If no team matches, ownTeamDead stays false
        // and the normal fog rules apply.
        foreach (var team in battleManager.battleData.battleTeams)
        {
            if (team.teamType == this.myTeam)
            {
                ownTeamDead = team.teamDead();
                break;
            }
        }
        // A fresh set replaces the old one. In the dead-team branch, ShowEverything then fills it
        // with every cell.
        visibleTiles = new HashSet<HexCoordinates>();
        // Once the player's own team is dead, the whole map is revealed.
        if (ownTeamDead)
        {
            ShowEverything();
        }
        else
        {
            // Which tiles (if any) are in sight?
            visibleTiles = BattleVision.VisibleTiles(battleManager.battleData, this.myTeam);
            // Fog is the inverse of visibility: visible cells lose their fog object and all others
            // show one.
            foreach (var pair in grid.cells)
            {
                if (visibleTiles.Contains(pair.Key))
                {
                    fogObjects[pair.Key].gameObject.SetActive(false);
                }
                else
                {
                    fogObjects[pair.Key].gameObject.SetActive(true);
                }
            }
            if (this.fogVeil != null)
            {
                this.fogVeil.Show(this.grid.terrain, this.grid.cells.Keys, visibleTiles);
            }

            // Which units (if any) are in sight?
            foreach (var kvp in battleManager.battleData.playerPositions)
            {
                // Units are first shown or hidden only by whether their tile is visible.
                if (visibleTiles.Contains(kvp.Key))
                {
                    foreach (var unitId in kvp.Value) battleManager.ShowUnit(unitId);
                }
                else
                {
                    foreach (var unitId in kvp.Value) battleManager.HideUnit(unitId);
                }
                // There may be a better way to do this but put all the units on my side back up.
                foreach (var unitId in kvp.Value)
                {
                    // Then every unit of this player's team on the tile is shown again. Because
                    // this runs after the hide, teammates stay visible even on fogged tiles.
                    if (battleManager.battleData.GetTeamFromUnit(
                        battleManager.battleData.battleUnits[unitId]
                        ) == myTeam)
                    {
                        Debug.Log("showing " + unitId + " cause they're on my team");
                        battleManager.ShowUnit(unitId);
                    }
                }
            }

            // Which map objects must be unseen?
            foreach (var kvp in battleManager.battleData.objectPositions)
            {
                foreach (var objectId in kvp.Value)
                {
                    AbilityObjectSerializable battleObject;
                    // TryGetValue leaves battleObject null for an unknown id. SeesObject then
                    // decides by tile visibility alone.
                    battleManager.battleData.battleObjects.TryGetValue(objectId, out battleObject);
                    if (this.SeesObject(battleObject, kvp.Key))
                    {
                        battleManager.ShowMapObject(objectId);
                    }
                    else
                    {
                        battleManager.HideMapObject(objectId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true iff the player's team can see that object on the given tile.
    /// This is the logic used to hide/show each object.
    /// </summary>
    public bool SeesObject(AbilityObjectSerializable aos, HexCoordinates tile)
    {
        // Objects marked secret need extra checks. With no selected unit they are never seen, and
        // BattleVision.HiddenFrom can hide them from this team. Every other case, including a null
        // object, comes down to whether the tile is in visibleTiles.
        if (aos != null && aos.SecretFromOtherTeams())
        {
            if (this.bum == null || BattleVision.HiddenFrom(this.battleManager.battleData, this.myTeam, aos))
            {
                return false;
            }
        }

        return this.visibleTiles.Contains(tile);
    }

    public void Init()
    {
        // GetFirstUnitId and SoftInit both take the player's first listed unit. SoftInit also
        // binds bum, which SwitchToFirstUnitInTurnQueue needs, because SwitchActiveUnitByUnitId
        // wipes the old bum's previews before switching.
        this.currentUnitId = GetFirstUnitId();
        this.SoftInit();

        // If no unit in the turn order belongs to this player and is alive and not stunned, the
        // first listed unit stays selected.
        this.SwitchToFirstUnitInTurnQueue();
    }

    public void PreInit() // runs in service of BattleManager's Awake()
    {
        // Every lookup here is by scene name or path. A missing object makes the GetComponent call
        // after it throw, so these names must match the scene.
        var ccGameObj = GameObject.Find("CursorManager");
        this.cursorManager = ccGameObj.GetComponent<BattleCursorManager>();

        var hgGameObj = GameObject.Find("Hex Grid");
        this.grid = hgGameObj.GetComponent<HexGrid>();

        this.plc = GameObject.Find("PlayerLevelCourier").GetComponent<CourierUnityHolder>().plc;

        this.myUnitCursor = GameObject.Find("MyUnitCursor");
        // Adds a TileMarker to the unit cursor only when it has none.
        if (this.myUnitCursor != null && this.myUnitCursor.GetComponent<TileMarker>() == null)
        {
            this.myUnitCursor.AddComponent<TileMarker>();
        }


        // Update the centralized settings
        masterSettings = GameObject.Find("Settings").GetComponent<MasterSettings>();

        battleManager = GameObject.Find("LevelManager").GetComponent<BattleManager>();
        healthJuice = GameObject.Find("UIManager/UICanvas/PlayerUI/HealthBar/HealthJuice").GetComponent<Image>();
        unitImage = GameObject.Find("UIManager/UICanvas/PlayerUI/UnitImage").GetComponent<Image>();
        bigLettersBox = GameObject.Find("UIManager/UICanvas/BigLetters");

        GameObject fogRoot = GameObject.Find("Fog");

        // Places one fog instance per cell at the world position of the cell's highest tile,
        // parented under the Fog root. Dictionary.Add throws on a duplicate key, so PreInit can
        // run only once per controller.
        foreach (KeyValuePair<HexCoordinates, HexCell> kvp in this.grid.cells)
        {
            Vector3 pos = HexCoordinates.ToWorldPosition(grid.GetHighestTile(kvp.Key));

            var fogObj = Instantiate(fogPrefab, pos, Quaternion.identity, fogRoot.transform);
            fogObjects.Add(kvp.Key, fogObj);
        }

        // An assigned veil is kept; otherwise one is created under the same Fog root.
        if (this.fogVeil == null)
        {
            this.fogVeil = FogVeil.Create(fogRoot.transform);
        }
    }

    public bool HaveAliveUnits()
    {
        // A unit counts as alive only with health above zero; an empty unit list gives false.
        BattlePlayerSerializable player = battleManager.battlePlayers[playerId];
        foreach (BattleUnitSerializable unit in player.units){
            if(unit.health > 0) return true;
        }

        return false;
    }

    public void SoftInit()  // called when we know where the player IS; whereas Init() figures out where AM I?
    {
        BattlePlayerSerializable player = battleManager.battlePlayers[playerId];
        // Always selects the player's first listed unit, ignoring any earlier currentUnitId. Its
        // game object is then found as a child of Units named by the id.
        this.currentUnitId = player.units[0].unitId;

        var unitGameObj = GameObject.Find("Units").transform.Find(this.currentUnitId.ToString()).gameObject;
        this.bum = unitGameObj.GetComponent<BattleUnitManager>();

        // Clears any attached ability and previews. The slot below is assigned directly rather
        // than through PrepareMove, so no range tiles are drawn here.
        this.cursorManager.DetachAbilityInstance();
        this.bum.WipeAttackPreviews();
        this.bum.WipePremovePreviews();

        this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityOne;

        RefreshUI();
    }

    // Just checks some miscellaneous keyboard commands.  Returns true if input has been used.
    private bool CheckMiscellaneous()
    {
        // Escape toggles the escape menu on each press, independent of the scoreboard check below.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            escapeMenuManager.showMe = !escapeMenuManager.showMe;
        }
        

      
        // The scoreboard shows only while its key is held, unit data exists and the escape menu is
        // closed; any other frame hides it.
        if (this.battleManager.battleData.scoreboard.unitData != null 
            && this.battleManager.battleData.scoreboard.unitData.Count > 0
            && !escapeMenuManager.showMe
            && UnityEngine.Input.GetKey(masterSettings.userSettings.keyMappings.scorescreen)) {
            scoreboardManager.showMe = true;
            return true;
		} else {
			scoreboardManager.showMe = false;
        }

        return false;
    }

    private bool CheckSwitchUnits()
    {
        // Keys are checked in a fixed order and the first released key wins, so at most one switch
        // happens per frame. The four slot keys pass list positions 0 to 3, not unit ids.
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchUnitOne))
        {
            this.SwitchActiveUnit(0);
            return true;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchUnitTwo))
        {
            this.SwitchActiveUnit(1);
            return true;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchUnitThree))
        {
            this.SwitchActiveUnit(2);
            return true;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchUnitFour))
        {
            this.SwitchActiveUnit(3);
            return true;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchNextUnit))
        {
            this.SwitchNextUnitKey();
            return true;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.switchToActiveUnit))
        {
            this.SwitchToFirstUnitInTurnQueue();
            return true;
        }
        // Centering the camera does not count as a switch, so the method still returns false and
        // DeploymentFlow goes on with its ghost logic.
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.centerCamera))
        {
            this.CenterCamera();
        }
        return false;
    }

    // Standard control behavior for Tab key to cycle through units
    public void SwitchNextUnitKey()
    {
        if (this.HaveAliveUnits())
        {
            // During deployment and the rested phase, Tab cycles every unit, dead ones included;
            // in other phases it skips the dead.
            if (battleManager.battleData.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment
                || battleManager.battleData.levelPhase == BattleSerializable.LevelPhaseType.BattleRested
                )
            {
                this.SwitchNextUnit();
            }
            else
            {
                this.SwitchNextValidUnit();
            }
        }
    }

    private void CenterCamera()
    {
        // With no living units and no selected ghost there is nothing to follow, so the camera
        // targets the middle of the map.
        if (HaveAliveUnits() || SelectedGhost())
        {
            LevelCameraManager._instance.target = this.FocusPoint();
        }
        else
        {
            LevelCameraManager._instance.target = HexGrid._instance.middleOfHexMap();
        }
    }

    public void SwitchNextUnit()
    {
        BattlePlayerSerializable player = battleManager.battlePlayers[this.playerId];
        // Finds the current unit's list position and selects the next one, wrapping around: with
        // three units and the current one at index 2, the next is index 0. Nothing happens if the
        // current id is not in the list.
        for (int i = 0; i < player.units.Count; i++)
        {
            if (player.units[i].unitId == this.currentUnitId)
            {
                int nextPosition = i + 1;
                if (nextPosition >= player.units.Count)
                {
                    nextPosition = 0;
                }
                this.SwitchActiveUnit(nextPosition);
                break;
            }
        }
    }

    public void SwitchNextValidUnit() // so you don't switch to dead units
    {
        BattlePlayerSerializable player = battleManager.battlePlayers[this.playerId];
        for (int i = 0; i < player.units.Count; i++)
        {
            if (player.units[i].unitId == this.currentUnitId)
            {
                bool searching = true;
                int nextPosition = i;
                // The loop ends only on a unit with health above zero. It wraps past the end and
                // can come back to the current unit itself, so at least one unit must be alive;
                // SwitchNextUnitKey checks HaveAliveUnits before calling.
                while (searching == true)
                {
                    nextPosition++;
                    if (nextPosition >= player.units.Count)
                    {
                        nextPosition = 0;
                    }
                    if (player.units[nextPosition].health > 0)
                    {
                        searching = false;
                        this.SwitchActiveUnit(nextPosition);
                        return;
                    }
                }

            }
        }
    }

    private void CheckSwitchAbilities() {
        // The channel state is read once, before any key is checked, so each ability key compares
        // against the same snapshot.
        Tuple<BattleUnitSerializable.UnitAction, AbilityInstance> channelTuple = bum.battleUnit.currentlyChanneledAbility();
        // Skip turn, the five ability keys and cancel premove are checked in that order, and at
        // most one of them acts per frame.
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.skipTurn)) {
            plc.RequestSkipTurn(this.currentUnitId);
            return;
        }

        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.abilityOne)) {
            this.PressAbilityKey(BattleUnitSerializable.UnitAction.abilityOne, 1, channelTuple);
            return;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.abilityTwo)) {
            this.PressAbilityKey(BattleUnitSerializable.UnitAction.abilityTwo, 2, channelTuple);
            return;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.abilityThree)) {
            this.PressAbilityKey(BattleUnitSerializable.UnitAction.abilityThree, 3, channelTuple);
            return;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.abilityFour)) {
            this.PressAbilityKey(BattleUnitSerializable.UnitAction.abilityFour, 4, channelTuple);
            return;
        }
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.ultimate)) {
            this.PressAbilityKey(BattleUnitSerializable.UnitAction.ultimate, 5, channelTuple);
            return;
        }
        // Cancelling also drops back to the default ability and clears this unit's premove preview
        // at once.
        if (UnityEngine.Input.GetKeyUp(masterSettings.userSettings.keyMappings.cancelPremove)) {
            plc.RequestCancelPremove(this.currentUnitId);
            this.SwitchToDefaultAbility();

            this.bum.WipePremovePreviews();
        }
    }

    /// <summary>
    /// Preses an ability key, with appropriate handling for dead abilities and such
    /// </summary>
    private void PressAbilityKey(BattleUnitSerializable.UnitAction slot, int abilitySpot, Tuple<BattleUnitSerializable.UnitAction, AbilityInstance> channelTuple ) {
        // Pressing the key of the slot being channeled does one of two things. If the channel
        // allows a recast, it re-aims with a forced redraw; otherwise it releases the channel and
        // returns to the default ability.
        if (channelTuple != null && channelTuple.Item1 == slot && AimsRecast(channelTuple.Item2)) {
            this.ForcePrepareMove(abilitySpot);
            return;
        } else if (channelTuple != null && channelTuple.Item1 == slot) {
            plc.RequestReleaseChannel(this.currentUnitId);
            this.SwitchToDefaultAbility();
            return;
        }

        // Every slot passed here is an ability, so GetAbility returns the unit's instance rather
        // than null.
        AbilityInstance ability = GetAbility(slot);

        // A recastable ability fires at once toward the unit's current facing. An ability off
        // cooldown also fires at once if its maxCastRange is 0 and its range is not adjustable;
        // otherwise it goes into aiming through PrepareMove. An ability still on cooldown ignores
        // the key.
        if (ability.CanRecast()) {
            this.RequestAbility(slot, new MoveDirection(this.bum.battleUnit.hexDirection));
            return;
        } else if (ability.remainingCooldown <= 0) {
            if (ability.am.maxCastRange == 0 && !ability.am.maxRangeAdjustable) {
                this.RequestAbility(slot, new MoveDirection(this.bum.battleUnit.hexDirection));
            } else {
                this.PrepareMove(abilitySpot);
            }
            return;
        }
    }

    private static bool AimsRecast(AbilityInstance ai) {
        // Recast aiming needs a live channel and CanRecast. Abilities that pass are exempt from
        // the cooldown fallback in PrepareMove, SwitchToDefaultAbility and
        // RefreshAbilityPreviewIfOutdated.
        return ai != null && ai.channel != null && ai.CanRecast();
    }

    
    private void RequestAbility(BattleUnitSerializable.UnitAction slot, MoveDirection moveDirection)
    {
        // Each ability slot maps to its own courier request. Move, skip and any other action send
        // nothing and also skip the premove redraw.
        switch (slot)
        {
            case (BattleUnitSerializable.UnitAction.abilityOne):
                plc.RequestAbilityOne(this.currentUnitId, moveDirection);
                break;

            case (BattleUnitSerializable.UnitAction.abilityTwo):
                plc.RequestAbilityTwo(this.currentUnitId, moveDirection);
                break;

            case (BattleUnitSerializable.UnitAction.abilityThree):
                plc.RequestAbilityThree(this.currentUnitId, moveDirection);
                break;

            case (BattleUnitSerializable.UnitAction.abilityFour):
                plc.RequestAbilityFour(this.currentUnitId, moveDirection);
                break;

            case (BattleUnitSerializable.UnitAction.ultimate):
                plc.RequestUltimate(this.currentUnitId, moveDirection);
                break;

            case (BattleUnitSerializable.UnitAction.move):
            case (BattleUnitSerializable.UnitAction.skip):
            default:
                return;
        }
        // After a request, the unit's premove is redrawn from the current grid and battle state.
        bum.ShowPremove(grid, battleManager);
    }

    private void CheckMouseClick()
    {
        // Clicking the tile the unit stands on (compared by highest tile) with an ability that
        // does not float only turns the unit toward the cursor's hex side instead of casting.
        if (UnityEngine.Input.GetMouseButtonUp(0))
        {
            AbilityInstance bai = this.GetCurrentAbility();
            if (HexGrid._instance.GetHighestTile(this.cursorManager.hexCoordinatePosition).Equals(HexGrid._instance.GetHighestTile(this.bum.gridPosition))
                && bai != null && bai.am.faceType != AbilityMeta.abilityFacingType.floating)
            { // QOL for spin spot
                this.plc.RequestFaceDirection(this.currentUnitId, this.cursorManager.hexSideFacing);
                return;
            }

            // The move is the cursor's offset from the unit plus the hex side faced. For example,
            // the cursor at x 5, z 3 with the unit at 4, 1 gives (1, 2).
            MoveDirection md = new MoveDirection(
                (sbyte)(cursorManager.hexCoordinatePosition.x - this.bum.gridPosition.x),
                (sbyte)(cursorManager.hexCoordinatePosition.z - this.bum.gridPosition.z),
                this.cursorManager.hexSideFacing
                );

            // The click is sent through the current slot; a slot of wait makes RequestAbility send
            // nothing.
            RequestAbility(this.currentAbilitySpot, md);
        }
    }

    public void AfterRefreshBattle()
    {
        // Clears tile visuals and divination hover state, recomputes fog, then fetches bum again
        // from battleUnits for the current unit. ForcePrepareMove is needed because PrepareMove
        // returns early when the slot equals lastAbilitySpot, which would leave the wiped range
        // tiles undrawn.
        WipeEverything();
        this.divination.Forget();
        this.RefreshVisibleTiles();
        this.bum = battleManager.battleUnits[this.currentUnitId].GetComponent<BattleUnitManager>();
        RefreshUI();
        this.ForcePrepareMove();
    }

    public void HandleInput()
    {
        // Unit switching is checked before the ghost test, so a switch this frame decides which
        // branch handles the rest of the input.
        CheckSwitchUnits();

        //make ghosts controllable.

        if (SelectedGhost()) {
            CheckGhostInput();
        } else {
            CheckSwitchAbilities();
            CheckMouseClick();
        }
    }

    public bool SelectedGhost() {
        // True when a unit is selected and the battle data treats it as a ghost; false when no
        // unit is selected.
        return this.bum != null && this.battleManager.battleData.IsGhost(this.bum.battleUnit);
    }

    private Vector3 FocusPoint() {
        // A ghost is focused on the world position of the highest tile at its grid position. If
        // that tile is missing, or the unit is not a ghost, the unit's transform position is used.
        if (SelectedGhost()) {
            var focusTile = HexGrid._instance.GetHighestTile(this.bum.gridPosition);
            if (focusTile != null) {
                return HexCoordinates.ToWorldPosition(focusTile);
            }
        }
        return this.bum.transform.position;
    }

    /// <summary>
    /// Ghosts accept only cancel premove or a left click on a legal step, and each accepted request
    /// redraws the ghost's premove at once.
    /// </summary>
    private void CheckGhostInput() {
        if (Input.GetKeyUp(masterSettings.userSettings.keyMappings.cancelPremove)) {
            plc.RequestCancelPremove(this.currentUnitId);
            this.bum.ShowPremove(grid, battleManager);
        } else if (Input.GetMouseButtonUp(0)) {
            var stepTile = GhostStepUnderCursor();
            if (stepTile != null) {
                plc.RequestGhostStep(this.currentUnitId, stepTile);
                this.bum.ShowPremove(grid, battleManager);
            }
        }
    }

    private HexCoordinates GhostStepUnderCursor() {
        // No step is offered unless the cursor is over a tile and IsGhostStep accepts that single
        // move from the unit's position. The returned coordinate is built from X and Z only.
        if (!cursorManager.cursorHitTile || cursorManager.hexCoordinatePosition == null) {
            return null;
        }

        HexCoordinates start = this.bum.gridPosition;
        HexCoordinates end = new HexCoordinates(cursorManager.hexCoordinatePosition.X, cursorManager.hexCoordinatePosition.Z);
        Move step = Move.GhostStep(start, end);

        if (!this.battleManager.battleData.IsGhostStep(start, step)) {
            return null;
        }

        return end;
    }

    private void AimGhost() {
        // Ghost aiming uses no ability slot, so any ability preview and cast tiles left from
        // before are removed.
        this.currentAbilitySpot = this.lastAbilitySpot = BattleUnitSerializable.UnitAction.wait;

        if (this.cursorManager.currentMove != null) {
            this.cursorManager.DetachAbilityInstance();
            this.bum.WipeAttackPreviews();
            WipeCastTiles();
        }

        var start = this.bum.gridPosition;
        // The ring of reachable tiles is rebuilt only when the selected unit or its position
        // changes, or when no ring exists. SwitchActiveUnitByUnitId sets ghostAimUnit to -1 to
        // force a rebuild.
        if (this.ghostAimUnit != this.currentUnitId || !start.Equals(this.ghostAimFrom) || this.ghostRange == null) {
            WipeCastTiles();
            ghostAimArrow = null;
            this.ghostRange = TileHighlights.Create(GameObject.Find("TileVisuals/RangeTiles").transform, "ghost range tiles");
            // d takes the values 30, 90, 150, 210, 270 and 330, one side direction per neighbor.
            // At most six tiles are marked, each needing a legal ghost step and an existing tile.
            for (var d = 30; d < 360; d += 60) {
                var end = HexCoordinates.GetNeighborCoords(start, (DirectionUtility.sideHexagonDirections)d);
                if (this.battleManager.battleData.IsGhostStep(start, Move.GhostStep(start, end))
                     && grid.GetHighestTile(end) != null) {
                    this.ghostRange.Add(end, Utility.whiteTileColor);
                }
            }

            this.ghostRange.Rebuild();

            this.ghostAimUnit = this.currentUnitId;
            this.ghostAimFrom = start;
        }

        var stepTile = GhostStepUnderCursor();

        // The arrow is recreated only when the hovered step changes, or when a step exists but the
        // arrow is gone. The static Equals accepts null on either side.
        if (!Equals(stepTile, this.ghostAimArrowTo) || (stepTile != null && this.ghostAimArrow == null)) {
            if (this.ghostAimArrow != null) {
                UnityEngine.Object.Destroy(this.ghostAimArrow.gameObject);
            }
            this.ghostAimArrow = stepTile != null ? PathArrow.Create(GameObject.Find("TileVisuals/CastTiles").transform, "ghost aim",
                new List<HexCoordinates>() { start, stepTile }, AbilityPresenter.arrowColor, 1.1f)
                : null;
            this.ghostAimArrowTo = stepTile;
        }
    }

    public void SwitchToDefaultAbility(bool force = false) {
        // force clears lastAbilitySpot so that PrepareMove redraws even when the slot does not
        // change.
        if (force) {
            this.lastAbilitySpot = BattleUnitSerializable.UnitAction.wait;
        }
        // Units not in the turn order are left alone, so nothing is aimed for undeployed units.
        if (this.battleManager.battleData.unitTurnOrder.Contains(this.currentUnitId)) {
            // Maps the current slot to its PrepareMove number; abilityOne, wait and any other
            // action all give 1.
            int spot = 1;
            switch (this.currentAbilitySpot) {
                case BattleUnitSerializable.UnitAction.abilityTwo:
                    spot = 2;
                    break;
                case BattleUnitSerializable.UnitAction.abilityThree:
                    spot = 3;
                    break;
                case BattleUnitSerializable.UnitAction.abilityFour:
                    spot = 4;
                    break;
                case BattleUnitSerializable.UnitAction.ultimate:
                    spot = 5;
                    break;
            }

            // For cooldowns >1, focus on "farming" cooldown tiles instead of aiming.
            AbilityInstance ability = this.GetAbility(this.currentAbilitySpot);
            // For example, with abilityThree selected and 2 turns of cooldown left, spot becomes
            // 1; with exactly 1 left, abilityThree stays.
            if (spot != 1
                && ability != null
                && ability.remainingCooldown > 1
                && !AimsRecast(ability)) {
                spot = 1;
            }

            this.PrepareMove(spot);
        }
    }

    //battle flow used in both battle phases to have simple, recyclable drop ins
    private void BattleFlow()
    {
        // BattleFlow always hides the countdown letters and shows the unit cursor; CountdownFlow
        // reverses this after calling it.
        bigLettersBox.SetActive(false);
        myUnitCursor.SetActive(true);

        // With an empty turn order there is nothing to act on yet, so input and aiming are
        // skipped.
        if (battleManager.battleData.unitTurnOrder.Count <= 0)
        {
            return;
        }

        {
            // Vision is recomputed once per change of turnCounter rather than every frame.
            var turnCounter = battleManager.battleData.turnCounter;
            if (this.turn != turnCounter) {
                this.turn = turnCounter;
                this.RefreshVisibleTiles();
            }
        }

        // Input and the divination hover are skipped on frames when handleInputThisFrame is false.
        if (this.handleInputThisFrame) {
			this.HandleInput();
            this.CheckDivination();
        }

        // Ghost aiming comes first. A dead unit that is not a ghost is left with no slot.
        // Otherwise a unit in wait regains aiming, but only on input frames.
        if (this.SelectedGhost()) {
            this.AimGhost();
        } else if (this.bum.battleUnit.health <= 0) {
            this.currentAbilitySpot = BattleUnitSerializable.UnitAction.wait;
        } else if (this.currentAbilitySpot == BattleUnitSerializable.UnitAction.wait && this.handleInputThisFrame) {
            // With no premove and no channel, aiming restarts with abilityOne.
            if (!this.ActivePremoveOrChannel()) {
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityOne;
                this.SwitchToDefaultAbility();
            } else if (this.lastAnimationState != this.bum.currentAnimation && this.bum.battleUnit.premove == null) {
                // Stop aiming when a premove animation is complete.
                this.SwitchToDefaultAbility();
                this.lastAnimationState = this.bum.currentAnimation;
            }
        }

        // Re-arms input for the next frame after one skipped frame.
        if (!this.handleInputThisFrame) {
            this.handleInputThisFrame = true;
        }
    }

    /// <summary>
    /// Divination!
    /// </summary>
    private void CheckDivination() {
        BattlePlayerSerializable bp;
        // Needs a cursor manager and this player's entry in battlePlayers; without either, no
        // hover is checked.
        if (cursorManager == null 
            || !this.battleManager.battlePlayers.TryGetValue(this.playerId, out bp)) {
            return;
        }

        var coord = cursorManager != null && cursorManager.cursorHitTile ? cursorManager.hexCoordinatePosition : null;

        // visibleTiles is passed only when fog of war is on; otherwise null is passed.
        ICollection<HexCoordinates> vis = masterSettings.gameSettings.fogOfWar ? visibleTiles : null;

        var hoverId = this.divination.Hover(this.battleManager.battleData, bp.units, coord, vis, Time.realtimeSinceStartup);

        // A negative id means no unit is hovered; any other id has its premove drawn.
        if (hoverId >= 0) {
            this.battleManager.getBattleUnitManager(hoverId).ShowPremove(grid, battleManager);
        }
    }

    private void PostEndFlow()
    {
        // CountdownFlow runs first. Setting showMe afterwards overrides CheckMiscellaneous, which
        // ran earlier in Update and may have cleared it, so the scoreboard stays up on the end
        // screen.
        this.CountdownFlow();

        this.scoreboardManager.showMe = true;
    }
    public void CountdownFlow() {
        // The deployment ghost belongs only to the deployment phase, so it is destroyed here at
        // once.
        if (deployGhost != null) {
            GameObject.DestroyImmediate(deployGhost);
            deployGhost = null;
        }
        // Deployed units keep their battle flow during the countdown. The letters and cursor are
        // then set after it, overriding what BattleFlow set.
        if (this.battleManager.battleData.unitTurnOrder.Contains(this.currentUnitId)) {
            this.BattleFlow();
        }

        bigLettersBox.SetActive(true);
        myUnitCursor.SetActive(false);

        Text txt = bigLettersBox.GetComponentInChildren<Text>();
        // The countdown shows ceil(timer / 1000) - 1: a minimumMoveTimer of 3500 gives 4 - 1 = 3,
        // and 1500 gives 1. At 1000 or below, the text becomes DEPLOY while the turn order is
        // empty and FIGHT otherwise.
        txt.text = (Mathf.CeilToInt(this.battleManager.sim.minimumMoveTimer / 1000f) - 1).ToString();
        if (this.battleManager.sim.minimumMoveTimer <= 1000f) {
            if (this.battleManager.battleData.unitTurnOrder.Count <= 0) {
                txt.text = "DEPLOY";
            }
            else {
                txt.text = "FIGHT";
            }
        }
    }

    // Note: DeploymentFlow does not have as many features as BattleFlow due to lack of direct relevance
    //       (don't need to worry about scroll zoom prior to deployment, for instance).
    private void DeploymentFlow()
    {
        // Switch keys are read here only while the selected unit is undeployed. Once the unit is
        // in the turn order, BattleFlow handles switching through HandleInput.
        bool wasSwitched = false;
        bigLettersBox.SetActive(false);


        if (!this.battleManager.battleData.unitTurnOrder.Contains(this.currentUnitId))
        {
           
            wasSwitched = this.CheckSwitchUnits();
        }

        if (wasSwitched == false) {
            if (!this.battleManager.battleData.unitTurnOrder.Contains(this.currentUnitId)) {
                myUnitCursor.SetActive(false);
                // The ghost is built from the selected unit's data and team color. RefreshUI
                // destroys it, so after a unit switch it is rebuilt for the new unit on the next
                // frame.
                if (this.deployGhost == null) {
                    BattlePlayerSerializable player = this.battleManager.battlePlayers[this.playerId];
                    this.deployGhost = Instantiate(BattleManager._instance.ghostPrefab, HexCoordinates.ToWorldPosition(new HexCoordinates(0, 0, 0)), Quaternion.identity);
                
                    var ghost = this.deployGhost.GetComponent<GhostManager>();
                    ghost.battleUnit = this.bum.battleUnit;
                    ghost.look = GhostManager.Look.Plan;
                    ghost.color = TeamsMeta.instance.teamMap[this.myTeam].color;
                    ghost.Start();
                }
            
                // Occupancy is checked at the lowest tile under the cursor, while the ghost is
                // placed on the highest. When a unit already stands on the lowest tile, the ghost
                // stays where it was and clicks do nothing.
                Dictionary<HexCoordinates, List<int>> units = BattleManager._instance.battleData.playerPositions;
                var tile = HexGrid._instance.GetLowestTile(this.cursorManager.hexCoordinatePosition);
                if (!units.ContainsKey(tile))
                {
                    // I'll want cursor manager to point to the tile and not me hypothetical spell piece
                    HexCoordinates tileCoords = HexGrid._instance.GetHighestTile(this.cursorManager.hexCoordinatePosition);
                    this.deployGhost.GetComponent<GhostManager>().gridPosition = tileCoords;
                    this.deployGhost.GetComponent<GhostManager>().hexDirection = this.cursorManager.hexSideFacing;

                    if (this.handleInputThisFrame && Input.GetMouseButtonUp(0))
                    {
                        // Deployment is requested only onto tiles whose highest level has Height
                        // under 5. The request carries the cursor coordinate and facing.
                        if (tileCoords.Height < 5)
                        {
                            plc.RequestDeployUnit(this.currentUnitId, this.cursorManager.hexCoordinatePosition, this.cursorManager.hexSideFacing);
                        }
                    }
                }

            }
            else if (this.battleManager.battleData.unitTurnOrder.Contains(this.currentUnitId)) {
                this.BattleFlow();
            }
        }

        
        // Re-arms input for the next frame.
        if (!this.handleInputThisFrame) {
            this.handleInputThisFrame = true;
        }
    }

    /// <summary>
    /// Roses and daisies... check Zoom in LevelCameraManager for what might actually be happening!
    /// </summary>
    public void CheckScroll() {
        // Only a non-zero wheel delta reaches the camera, and only when a camera manager exists.
        var scrollAxisValue = Input.GetAxis("Mouse ScrollWheel");
        if (scrollAxisValue != 0 && LevelCameraManager._instance != null) {
            LevelCameraManager._instance.Zoom(scrollAxisValue);
        }
    }

    private int GetFirstUnitId()
    {
        // Reads index 0, so it throws if the player has no units.
        return battleManager.battlePlayers[this.playerId].units[0].unitId;
    }

    /// <summary>
    /// Static, so it clears the shared TileVisuals containers for cast, range and premove tiles no
    /// matter which controller calls it.
    /// </summary>
    public static void WipeEverything() {
        WipeCastTiles();
        WipeAllPremoves();
    }

    public void ClearEverythingAndRefreshTiles() {
        WipeEverything();
        this.RefreshVisibleTiles();
    }

    public void Update()
    {
        //cover this in a boolean so there's a one time trigger...
        if (this.actionSinceLastFrame) {
            this.actionSinceLastFrame = false;
            // Runs before any input is read, so a preview made stale by an executed action is
            // redrawn before this frame's clicks use it.
            this.RefreshAbilityPreviewIfOutdated();
        }

        // Runs every frame regardless of handleInputThisFrame, so Escape and the scoreboard key
        // always respond; scrolling waits for input frames.
        this.CheckMiscellaneous();
        if (this.handleInputThisFrame) {
            this.CheckScroll();
        }

        // Detects the selected unit dying. wasAlive is true on the very first frame
        // (lastFrameUnitId is -1), false right after a switch to another unit, and otherwise last
        // frame's alive state.
        GameObject bumObj = battleManager.battleUnits[this.currentUnitId];
        if (bumObj != null) {
            BattleUnitManager bum = bumObj.GetComponent<BattleUnitManager>();

            bool alive = bum.battleUnit.health > 0;
            bool wasAlive = this.currentUnitId != this.lastFrameUnitId ? this.lastFrameUnitId == -1 : this.lastFrameAlive;

            // A unit that has just died is switched away from, but a ghost the player switched to
            // on purpose stays selected. A dead unit that is not a ghost is always switched away
            // from while any living unit remains.
            if (!alive && (wasAlive || !this.battleManager.battleData.IsGhost(bum.battleUnit)) && this.HaveAliveUnits()) {
                this.SwitchNextUnitKey();
            }

            // Recorded after any switch above, so the next frame compares against the newly
            // selected unit.
            this.lastFrameUnitId = this.currentUnitId;
            this.lastFrameAlive =
                this.battleManager.battleUnits[this.currentUnitId].GetComponent<BattleUnitManager>().battleUnit.health > 0;
        }

        // The red screen is hidden every frame. It is turned back on only during battle execution,
        // when the selected unit is first in the turn order.
        var redScreen = GameObject.Find("UIManager/UICanvas").transform.Find("RedScreen").gameObject;
        redScreen.SetActive(false);

        // The enum import is problematic in this file so we address it directly.
        switch (battleManager.battleData.levelPhase)
        {
            // The phase picks the flow; any phase not listed runs BattleFlow.
            case BattleSerializable.LevelPhaseType.PostEndScreen:
                this.PostEndFlow();
                break;

            case BattleSerializable.LevelPhaseType.BattleExecution:
			    if (battleManager.battleData.unitTurnOrder[0].Equals(this.currentUnitId)) {
					redScreen.SetActive(true);
				}
                BattleFlow();
                break;

            case BattleSerializable.LevelPhaseType.BattleStart:
            case BattleSerializable.LevelPhaseType.BattleRested:
                CountdownFlow();
                break;


            case BattleSerializable.LevelPhaseType.BattleDeployment:
                DeploymentFlow();
                break;

            default:
                this.BattleFlow();
                break;
        }
    }

    //red screens for input reminders
    void ChooseMoveFlow(){
         GameObject redScreen = GameObject.Find("UIManager/UICanvas/RedScreen");

            if (battleManager.battleData.unitTurnOrder[0].Equals(this.currentUnitId))
            {
                redScreen.SetActive(true);
            }
    }

    private bool ActivePremoveOrChannel()
    {
        // True while the unit has a queued premove or is channeling any ability.
        return this.bum.battleUnit.premove != null || this.bum.battleUnit.currentlyChanneledAbility() != null;
    }

    public void LateUpdate()
    {
        // Sets the health bar's x scale to health over max health. The unit cursor follows the
        // highest tile at the unit's grid cell, and its sprite is hidden while the unit is a
        // ghost.
        if (this.bum != null && this.bum.unitMeta != null) {
            float hRat = this.bum.battleUnit.health / this.bum.unitMeta.maxHealth;
            this.healthJuice.transform.localScale = new Vector3(hRat, this.healthJuice.transform.localScale.y, this.healthJuice.transform.localScale.z);
            HexCoordinates coord = new HexCoordinates(this.bum.battleUnit.gridX, this.bum.battleUnit.gridZ);
            if (HexGrid._instance.GetHighestTile(coord) != null) {
                this.myUnitCursor.transform.position = HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(new HexCoordinates(this.bum.battleUnit.gridX, this.bum.battleUnit.gridZ)));
            }

            var sr = this.myUnitCursor.GetComponent<SpriteRenderer>();
            if (sr != null) {
                sr.enabled = !this.battleManager.battleData.IsGhost(this.bum.battleUnit);
            }
        }
    }

    public void RefreshUI() //has to be public because of the divide, while moving and such.
    {                       //I'm just going to be lazy with that divide. THis metod is public.
        // Tooltip buttons are looked up by scene path on every call; the ultimate button comes
        // from UltimateButton, which can create it.
        TooltipButton abilityOne = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityOne").GetComponent<TooltipButton>();
        TooltipButton abilityTwo = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityTwo").GetComponent<TooltipButton>();
        TooltipButton abilityThree = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityThree").GetComponent<TooltipButton>();
        TooltipButton abilityFour = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityFour").GetComponent<TooltipButton>();
        TooltipButton ultimate = this.UltimateButton();
        TooltipButton passive = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/passive").GetComponent<TooltipButton>();
		TooltipButton passiveTwo = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/passive2").GetComponent<TooltipButton>();

        // Ordering and structure may need to change for squads...
        //this line assigns an abilityInstance = to the bumabilityInstance... meaning
        //the battleUnitManager is holding the ability, but now so is the Tooltip
        //button of that ability.
        abilityOne.abilityInstance = this.bum.battleUnit.abilityOne;
        abilityTwo.abilityInstance = this.bum.battleUnit.abilityTwo;
        abilityThree.abilityInstance = this.bum.battleUnit.abilityThree;
        abilityFour.abilityInstance = this.bum.battleUnit.abilityFour;
        ultimate.abilityInstance = this.bum.battleUnit.ultimate;
        // The ultimate tooltip is hidden when the unit's ultimate id is zeeNoUlt.
        ultimate.gameObject.SetActive(this.bum.battleUnit.ultimate.id != AbilityUtility.AbilityEnum.zeeNoUlt);
        
        // Passive slots are filled in list order, up to two.
        if (this.bum.battleUnit.passives.Count > 0) {
            passive.passiveInstance = this.bum.battleUnit.passives[0];
            if (this.bum.battleUnit.passives.Count > 1) {
                passiveTwo.passiveInstance = this.bum.battleUnit.passives[1];
            }
        }


        // Tooltips need to be refreshed at proper times, not per frame...
        abilityOne.RefreshMe();
        abilityTwo.RefreshMe();
        abilityThree.RefreshMe();
        abilityFour.RefreshMe();
        ultimate.RefreshMe();
        passive.RefreshMe();
        passiveTwo.RefreshMe();

        // Destroying the deploy ghost here makes DeploymentFlow rebuild it from the newly selected
        // unit.
        if (this.deployGhost != null) {
            GameObject.DestroyImmediate(deployGhost);
            deployGhost = null;
        }

        // The health bar takes the team color at 0.75 alpha.
        var color = TeamsMeta.instance.teamMap[this.bum.battleTeam.teamType].color;
        color = new Color(color.r, color.g, color.b, 0.75f);

        this.healthJuice.color = color;

        // Teammates' premoves are redrawn on each UI refresh.
        this.ShowAllTeammatesPremoves();
    }

    private TooltipButton UltimateButton()
    {
        var tooltips = GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips").transform;

        // An existing ultimate button is reused. Otherwise abilityFour is cloned and placed one
        // more step along the same spacing: abilityThree at x 100 and abilityFour at x 160 put the
        // ultimate at 220.
        var existing = tooltips.transform.Find("ultimate");
        if (existing != null) {
            return existing.GetComponent<TooltipButton>();
        }

        RectTransform th = (RectTransform)tooltips.Find("abilityThree");
        RectTransform fo = (RectTransform)tooltips.Find("abilityFour");

        var tooltipObj = GameObject.Instantiate(fo.gameObject, tooltips);
        tooltipObj.name = "ultimate";

        ((RectTransform)tooltipObj.transform).anchoredPosition = fo.anchoredPosition + (fo.anchoredPosition - th.anchoredPosition);

        return tooltipObj.GetComponent<TooltipButton>();
    }

    public void SwitchActiveUnit(int unitPosition)
    {
        BattlePlayerSerializable player = this.battleManager.battlePlayers[this.playerId];
        //Creates a failsafe in case you try to click on a unit that doesn't exist.
        int actualPosition = unitPosition;
        // Positions past the end clamp to the last unit, so the fourth unit key with three units
        // selects the third.
        if(unitPosition >= player.units.Count){
            actualPosition = player.units.Count - 1;
        }
        //get the actual unit at a certain position in the unit arrangement
        int unitId = player.units[actualPosition].unitId;
        //switch active unit is important because it swhich the abstract "my" unit to be the selected unit
        SwitchActiveUnitByUnitId(unitId);
    }
    /// <summary>
    /// Because we were getting confused by the difference between unitPosition, and changing units
    /// based off their "id", this method kept getting overloaded.  All it does is switch units 
    /// and attach the ability instance the of unit and prepare the tiles, and clears the UI tooltip
    /// buttons, also sets the camera focus to the switched unit.
    /// </summary>
    /// <param name="unitId"></param>
    public void SwitchActiveUnitByUnitId(int unitId)
    {
        // The old unit's previews are wiped before bum is reassigned; after this point bum refers
        // to the new unit.
        cursorManager.DetachAbilityInstance();
        bum.battleUnit.abilityOne.WipeAttackPreview();
        bum.battleUnit.abilityTwo.WipeAttackPreview();
        bum.battleUnit.abilityThree.WipeAttackPreview();
        bum.battleUnit.abilityFour.WipeAttackPreview();
        bum.battleUnit.ultimate.WipeAttackPreview();

        this.currentUnitId = unitId;
        bum = battleManager.battleUnits[this.currentUnitId].GetComponent<BattleUnitManager>();
        // -1 matches no unit id, which forces AimGhost to rebuild its ring for the new unit.
        ghostAimUnit = -1;

        //update the UI again
        RefreshUI();
        // The cursor measures from the new unit's position.
        cursorManager.origin = this.bum.gridPosition;

        //Switch active unit calls this switching to default ability, The point is here for good readibility
        this.SwitchToDefaultAbility(true);

       

        // The camera follows only units already in the turn order, and only when the user setting
        // is on.
        if(battleManager.battleData.unitTurnOrder.Contains(unitId) && masterSettings.userSettings.centerCameraOnSwitch)
            LevelCameraManager._instance.target = this.FocusPoint();
    }

    public static void WipeAllPremoves() {
        Utility.ClearGameObject("TileVisuals", "Premove");
    }

    public void ShowAllTeammatesPremoves() {
        foreach (var unit in this.battleManager.battleData.GetTeamUnits(this.myTeam)) {
            // Dead teammates show premoves only if they are ghosts.
            if (unit.health > 0 || this.battleManager.battleData.IsGhost(unit)) {
                unit.GetBattleUnitManager().ShowPremove(grid, battleManager);
            }
        }
    }

    public void SwitchToFirstUnitInTurnQueue()
    {
        BattlePlayerSerializable player = this.battleManager.battlePlayers[this.playerId];
        // The turn order sets priority: the first id in it that belongs to this player, is alive
        // and is not stunned gets selected.
        foreach (int i in this.battleManager.battleData.unitTurnOrder)
        {
            foreach (BattleUnitSerializable unit in player.units)
            {
                if (unit.unitId == i)
                {
                    //we don't "look at" dead or stunned units.
                    if (unit.health > 0 && unit.isStunned == false)
                    {
                        this.SwitchActiveUnitByUnitId(unit.unitId);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets rid of the cast tiles prepared by this controller.
    /// </summary>
    public static void WipeCastTiles()
    {
        // Range and cast tiles live in separate TileVisuals containers; both are cleared together.
        Utility.ClearGameObject("TileVisuals", "CastTiles");
        Utility.ClearGameObject("TileVisuals", "RangeTiles");
    }

    public AbilityInstance GetAbility(BattleUnitSerializable.UnitAction abilitySpot)
    {
        // Wait, move, skip and any other non-ability action map to null.
        switch (abilitySpot) {
            case BattleUnitSerializable.UnitAction.abilityOne: return this.bum.battleUnit.abilityOne;
            case BattleUnitSerializable.UnitAction.abilityTwo: return this.bum.battleUnit.abilityTwo;
            case BattleUnitSerializable.UnitAction.abilityThree: return this.bum.battleUnit.abilityThree;
            case BattleUnitSerializable.UnitAction.abilityFour: return this.bum.battleUnit.abilityFour;

            // HARD CODED
            case BattleUnitSerializable.UnitAction.ultimate: return this.bum.battleUnit.ultimate;
        }

        return null;
    }

    public AbilityInstance GetCurrentAbility()
    {
        // Same mapping as GetAbility, applied to currentAbilitySpot; null while the slot is wait.
        switch (this.currentAbilitySpot) {
            case BattleUnitSerializable.UnitAction.abilityOne: return this.bum.battleUnit.abilityOne;
            case BattleUnitSerializable.UnitAction.abilityTwo: return this.bum.battleUnit.abilityTwo;
            case BattleUnitSerializable.UnitAction.abilityThree: return this.bum.battleUnit.abilityThree;
            case BattleUnitSerializable.UnitAction.abilityFour: return this.bum.battleUnit.abilityFour;

            // HARD CODED
            case BattleUnitSerializable.UnitAction.ultimate: return this.bum.battleUnit.ultimate;
        }

        return null;
    }

    /// <summary>
    /// Implements the qol feature for returning to ability one after using any ability.
    /// </summary>
    /// <param name="unitId"></param>
    public void ReturnToDefaultAbilityAfterUse(int unitId) {
        // Acts only for the selected, living unit while it is aiming something other than
        // abilityOne or wait.
        if (unitId != this.currentUnitId
            || this.bum == null 
            || this.bum.battleUnit.health <= 0
            || this.currentAbilitySpot == BattleUnitSerializable.UnitAction.abilityOne
            || this.currentAbilitySpot == BattleUnitSerializable.UnitAction.wait) {
            return;
        }

        var bu = this.bum.battleUnit;
        if (bu.lastAction == null) {
            return;
        }

        var channelTuple = bu.currentlyChanneledAbility();

        // Returns to abilityOne in two cases: the last action used the current slot and the unit
        // is not now channeling that slot, or the unit moved while channeling nothing. A slot
        // whose channel is still running keeps its aim.
        var stillAtCurrentAbilitySpot = bu.lastAction.action == this.currentAbilitySpot
            && (channelTuple == null || channelTuple.Item1 != this.currentAbilitySpot);

        var movedWithoutChannel = bu.lastAction.action == BattleUnitSerializable.UnitAction.move && channelTuple == null;

        if (stillAtCurrentAbilitySpot || movedWithoutChannel) {
            // Forced, so the abilityOne range is redrawn even if lastAbilitySpot already matches
            // it.
            this.ForcePrepareMove(1);
        }
    }

    public void OnActionExecuted() {
        // Only sets the flag; the actual check happens in the next Update.
        this.actionSinceLastFrame = true;
    }

    private void RefreshAbilityPreviewIfOutdated() {
        var ability = this.GetCurrentAbility();
        // Nothing to refresh without an aimed ability, an attached move and a living unit.
        if (ability == null 
            || this.cursorManager == null 
            || this.cursorManager.currentMove == null
            || this.bum.battleUnit.health <= 0) {
            return;
        }

        // Any change since PrepareMove drew the tiles forces a full redraw from the default
        // ability. The changes are a cooldown above 1 without recast, a new position, a different
        // min or cast range, or a change in recast aiming. Otherwise only the ability's own
        // preview is refreshed against the attached move.
        if ((ability.remainingCooldown > 1 && !AimsRecast(ability) )
           || !this.bum.gridPosition.Equals(this.preparedFrom)
           || ability.minRange != this.preparedMinRange
           || CastRange(ability) != this.preparedMaxRange
           || AimsRecast(ability) != this.preparedRecast) {
            this.SwitchToDefaultAbility(force: true);
            return;
        }

        ability.RefreshAttackPreviewIfOutdated(this.cursorManager.currentMove, this.battleManager.battleData);
    }
    /// <summary>
    /// Cast range, adjusted for tiles-per-turn
    /// </summary>
    private static int CastRange(AbilityInstance ability) {
        // Abilities with tilesPerTurn that do not target a tile reach minRange + tilesPerTurn - 1:
        // minRange 1 and tilesPerTurn 3 give 3. Other abilities use maxRange.
        if (ability.tilesPerTurn > 0 && !ability.am.targetsTile) {
            return ability.minRange + ability.tilesPerTurn - 1;
        } else {
            return ability.maxRange;
        }
    }

    /// <summary>
    /// Prepares for ability input - but forces a redraw of the ability tiles.
    /// </summary>
    public void ForcePrepareMove(int abilitySpot) {
        // Clearing lastAbilitySpot gets past PrepareMove's same-slot early return.
        this.lastAbilitySpot = BattleUnitSerializable.UnitAction.wait;
        this.PrepareMove(abilitySpot);
    }

    public void ForcePrepareMove() {
        // Re-prepares the current slot by its number; wait or any non-ability falls back to slot
        // 1.
        switch (this.currentAbilitySpot) {

            case BattleUnitSerializable.UnitAction.abilityOne:
                this.ForcePrepareMove(1);
                break;

            case BattleUnitSerializable.UnitAction.abilityTwo:
                this.ForcePrepareMove(2);
                break;

            case BattleUnitSerializable.UnitAction.abilityThree:
                this.ForcePrepareMove(3);
                break;

            case BattleUnitSerializable.UnitAction.abilityFour:
                this.ForcePrepareMove(4);
                break;

            case BattleUnitSerializable.UnitAction.ultimate:
                this.ForcePrepareMove(5);
                break;

            default:
                this.ForcePrepareMove(1);
                break;
        }
    }

    public void PrepareMove(int abilitySpot)
    {
        // Dead unit?
        if (this.bum.battleUnit.health <= 0) {
            // A dead unit aims nothing. Both slots go to wait, so the next PrepareMove for any
            // ability is not cut short, and range tiles and the attached ability are removed.
            this.currentAbilitySpot = this.lastAbilitySpot = BattleUnitSerializable.UnitAction.wait;
            WipeCastTiles();
            this.cursorManager.DetachAbilityInstance();
            return;
        }

        // Numbers 1 to 5 select abilityOne through ultimate; any other number means wait.
        switch (abilitySpot)
        {
            case 1:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityOne;
                break;

            case 2:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityTwo;
                break;

            case 3:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityThree;
                break;

            case 4:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.abilityFour;
                break;

            case 5:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.ultimate;
                break;

            default:
                this.currentAbilitySpot = BattleUnitSerializable.UnitAction.wait;
                break;
        }

        // If the slot is the same as the last one drawn, the tiles are already current and nothing
        // is redrawn. ForcePrepareMove and SwitchToDefaultAbility(true) clear lastAbilitySpot to
        // get past this.
        if(this.currentAbilitySpot == this.lastAbilitySpot)
        {
            return;
        }

        this.bum.WipeAttackPreviews();
        //need to specify which ability it is to view.
        AbilityInstance abilityCurrent = this.GetCurrentAbility();

       

        Move preparedMove = new Move();
        preparedMove.action = this.currentAbilitySpot;

        // For cooldowns >1, focus on "farming" cooldown tiles instead of aiming.
        if (abilityCurrent != null
            && abilityCurrent.remainingCooldown > 1
            && !AimsRecast(abilityCurrent)) 
        {
            // abilityOne keeps its slot but aims nothing. Other slots hand over to
            // SwitchToDefaultAbility, which re-prepares slot 1 for a unit in the turn order.
            if (this.currentAbilitySpot == BattleUnitSerializable.UnitAction.abilityOne) {
                this.lastAbilitySpot = this.currentAbilitySpot;
                WipeCastTiles();
                this.cursorManager.DetachAbilityInstance();
            } else {
                this.SwitchToDefaultAbility();
            }
            return;
        }

        // Recorded before drawing, so repeated calls for this slot return early.
        this.lastAbilitySpot = this.currentAbilitySpot;

        WipeCastTiles();
        this.cursorManager.AttachAbilityInstance(abilityCurrent, preparedMove);
        if (abilityCurrent != null)
        {
            // Snapshot of the values the tiles are drawn from, used later for staleness checks.
            int maxRange = CastRange(abilityCurrent);
            this.preparedFrom = this.bum.gridPosition;
            this.preparedMinRange = abilityCurrent.minRange;
            this.preparedMaxRange = maxRange;
            this.preparedRecast = AimsRecast(abilityCurrent);

            Dictionary<HexCoordinates, int> castTiles;
            
            // Abilities with hardLineDirection take candidate tiles from the hard-line range
            // query; others use the plain range. Both ignore height.
            if (abilityCurrent.am.hardLineDirection)
            {
              castTiles = grid.GetSpellRangeIgnoreHeightHardLineDirection(this.bum.gridPosition, maxRange);
            } else
            {
                castTiles = grid.GetSpellRangeIgnoreHeight(this.bum.gridPosition, maxRange);
            }
            TileHighlights highlights = TileHighlights.Create(GameObject.Find("TileVisuals/RangeTiles").transform, "range tiles");

            // Choose tiles to display range for.
            var displayRangeTiles = AbilityPresenter.For(abilityCurrent).AimTiles(abilityCurrent, battleManager.battleData);
            // When the presenter supplies its own aim tiles, they are highlighted as given and
            // castTiles is emptied, so the minimum-range filter below does not apply to them.
            if (displayRangeTiles != null) {
                castTiles.Clear();
                foreach (HexCoordinates coords in displayRangeTiles) {
                    highlights.Add(coords, Utility.whiteTileColor);
                }
            }

            foreach (var kvp in castTiles) {
                HexCoordinates tile = kvp.Key;
                // For example, with minRange 2 a tile one step away stays unmarked, while tiles
                // two or more steps away are marked if the grid has a tile at that coordinate.
                if (HexCoordinates.DistanceBetweenTwoCoordinates(this.bum.gridPosition, tile) >= abilityCurrent.minRange) {
                    var highest = grid.GetHighestTile(tile);
                    if (highest != null) {
                        highlights.Add(tile, Utility.whiteTileColor);
                    }
                }
            }

            highlights.Rebuild();

        }

    }

    /// <summary>
    /// Holds hover state across frames. CheckDivination feeds it on each input frame, and
    /// AfterRefreshBattle makes it forget.
    /// </summary>
    public readonly SpatulamancyDivination divination = new SpatulamancyDivination();

    /// <summary>
    /// Unit id and alive state seen by the previous Update, used for the death check; -1 means no
    /// frame has run yet.
    /// </summary>
    private int lastFrameUnitId = -1;
    private bool lastFrameAlive;

    /// <summary>
    /// ghostAimUnit and ghostAimFrom record which unit and position the ghost range ring was built
    /// for; -1 matches no unit.
    /// </summary>
    private int ghostAimUnit = -1;
    private HexCoordinates ghostAimFrom;
    private TileHighlights ghostRange;

    /// <summary>
    /// The step arrow and the tile it points to; ghostAimArrowTo is null while no legal step is
    /// hovered.
    /// </summary>
    private PathArrow ghostAimArrow;
    private HexCoordinates ghostAimArrowTo;
}
