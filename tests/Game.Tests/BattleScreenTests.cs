using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("player loop")]
public class BattleScreenTests : IDisposable
{
    public void Dispose() { PlayerLoop.Reset(); }

    // The Battle scene with the map, after the client's BattleInit; the player has a unit of the shipped jobs.
    static TyrantGameAndLobbyClient Loaded()
    {
        MasterSettings.LoadContent(ContentSource.Base.folder);
        var gs = new GameSettings();
        var offline = new OfflineLobby(gs, BattleStage.Map(), "You");
        offline.lobby.AddUnitIfAllowed(offline.playerId, JobUtility.JobEnum.Brawler, GenderUtility.GenderEnum.MALE, gs);
        return BattleStage.Load(BattleStage.Map(), offline.lobby.BuildBattle(gs), offline.playerId, offline);
    }

    static string[] Faults()
    {
        return BattleStage.exceptions.Take(BattleStage.loggedByInit).Where(e => !e.Contains("NotImplementedException")).ToArray();
    }

    [Fact]
    public void TheMapIsBuiltFromTheMapDataWithItsHeights()
    {
        Loaded();
        HexGrid grid = HexGrid._instance;
        Assert.Equal(37, grid.cells.Count);
        Assert.Equal(3, grid.GetHighestTile(new HexCoordinates(1, 0)).Height);
        Assert.Equal(1.5f, grid.cells[new HexCoordinates(1, 0)].transform.localPosition.y, 3);
        Assert.Equal(0.5f, grid.cells[new HexCoordinates(-2, 1)].transform.localPosition.y, 3);
        Assert.Equal(1.5f, grid.GroundY(HexCoordinates.ToWorldPosition(new HexCoordinates(1, 0)), 0), 3);
        Assert.NotEmpty(GameObject.Find("Hex Grid/Hex Mesh").GetComponent<MeshCollider>().sharedMesh.triangles);
    }

    [Fact]
    public void TheScenesLookupsAreSatisfied()
    {
        Loaded();
        Assert.True(BattleStage.initFault == null || BattleStage.initFault is NotImplementedException, "" + BattleStage.initFault);
        Assert.True(Faults().Length == 0, string.Join("\n\n", Faults()));
        Assert.Equal(37, PlayerController._instance.fogObjects.Count);
        Assert.NotNull(GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityOne"));
        Assert.NotNull(GameObject.Find("UIManager/UICanvas").GetComponent<TurnTimerView>());
    }

    [Fact]
    public void AClickOnATileThroughTheCameraReachesThatTile()
    {
        Loaded();
        PlayerLoop.Advance(1f);
        BattleStage.ClickTile(1, 0);
        Assert.Equal(new HexCoordinates(1, 0), CursorManager._instance.hexCoordinatePosition);
        Assert.Equal(3, CursorManager._instance.hexCoordinatePosition.Height);
        BattleStage.ClickTile(-2, 1);
        Assert.Equal(new HexCoordinates(-2, 1), CursorManager._instance.hexCoordinatePosition);
        Assert.Equal(1, CursorManager._instance.hexCoordinatePosition.Height);
    }

    // Two teams of one unit each, placed and faced, the first with a Blind debuff; their looks in the meta tables.
    static BattleSerializable TwoUnits()
    {
        var battle = new BattleSerializable();
        battle.levelPhase = BattleSerializable.LevelPhaseType.BattleExecution;
        foreach (var team in new[] { TeamUtility.TeamType.RED, TeamUtility.TeamType.BLUE })
        {
            int id = team == TeamUtility.TeamType.RED ? 1 : 2;
            var unit = new BattleUnitSerializable { unitId = id, gender = GenderUtility.GenderEnum.MALE, health = 30 };
            unit.gridX = id == 1 ? 0 : -2;
            unit.gridZ = id == 1 ? 0 : 1;
            unit.hexDirection = DirectionUtility.sideHexagonDirections.east;
            var player = new BattlePlayerSerializable { playerId = id, playerName = team.ToString() };
            player.units.Add(unit);
            var bts = new BattleTeamSerializable { teamType = team };
            bts.battlePlayers.Add(player);
            battle.battleTeams.Add(bts);
            battle.unitTurnOrder.Add(id);
            TeamsMeta.instance.teamMap[team] = new TeamMeta { teamType = team, color = id == 1 ? Color.red : Color.green };
        }
        battle.PostLoadInit();
        battle.battleUnits[1].debuffs[EffectUtility.EffectEnum.Blind] = new System.Collections.Generic.List<Effect> { new Effect { effectId = 7, turnsRemaining = 2 } };
        JobsMeta.instance.jobMap[JobUtility.JobEnum.None] = new UnitMeta { maxHealth = 100 };
        EffectsMeta.instance.effectMap[EffectUtility.EffectEnum.Blind] = new EffectMeta { displayName = "Blind" };
        return battle;
    }

    [Fact]
    public void UnitsStandOnTheirTilesWithFacingIndicatorHealthAndBadges()
    {
        Loaded();
        BattleManager bm = BattleManager._instance;
        bm.battleData = TwoUnits();
        bm.HardInitUnits();
        bm.EnableUnit(1);
        bm.EnableUnit(2);
        PlayerLoop.Frame(0.02f);
        GameObject unit = GameObject.Find("Units/1");
        Assert.Equal(HexCoordinates.ToWorldPosition(new HexCoordinates(0, 0, 1)), unit.transform.position);
        Assert.Equal(190f, unit.transform.eulerAngles.y, 2);
        Assert.Equal(0.5f, GameObject.Find("Units/2").transform.position.y, 3);
        Assert.Equal(Color.red.r, unit.transform.Find("TeamIndicator").GetComponent<SpriteRenderer>().color.r);
        Assert.Equal("30", GameObject.Find("UIManager/UICanvas/AboveUnitPanels/1/Panel/Health").GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(BattleCommands.Hover("Effects/1/EffectManager(Clone)"));
        Assert.Equal("Blind", GameObject.Find("UIManager/UICanvas/Tooltip Panel/Tooltip/Name").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Contains("Turns left: 2", GameObject.Find("UIManager/UICanvas/Tooltip Panel/Tooltip/TooltipProperties").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void CombatNumbersOfOneKindAddUpOverTheUnitAndGoWhenTheirTimeIsUp()
    {
        Loaded();
        BattleManager bm = BattleManager._instance;
        bm.battleData = TwoUnits();
        bm.HardInitUnits();
        BattleUnitSerializable target = bm.battleData.battleUnits[2];
        bm.sim = null; // no battle clock (the start countdown) holds the numbers
        GameObject container = bm.abilityCombatNumberContainer;
        bm.InstantiateCombatNumber(5, target, 1, container, Color.white, 300, -20, true);
        bm.InstantiateCombatNumber(7, target, 1, container, Color.white, 300, -20, true);
        Assert.Equal(1, container.transform.childCount);
        Assert.Equal("12", container.transform.GetChild(0).GetComponentInChildren<CombatNumber>().damageText.text);
        PlayerLoop.Advance(0.5f);
        Assert.Equal(0, container.transform.childCount);
    }

    [Fact]
    public void TheFogVeilCoversEveryTileOutOfSight()
    {
        Loaded();
        var visible = new System.Collections.Generic.HashSet<HexCoordinates> { new HexCoordinates(0, 0), new HexCoordinates(1, 0) };
        FogVeil veil = PlayerController._instance.fogVeil;
        veil.Show(HexGrid._instance.terrain, HexGrid._instance.cells.Keys, visible);
        Assert.Equal(35, veil.hidden.Count);
        Assert.DoesNotContain(new HexCoordinates(1, 0), veil.hidden);
        Assert.True(veil.GetComponent<MeshRenderer>().enabled);
        Assert.NotEmpty(veil.GetComponent<MeshFilter>().sharedMesh.triangles);
    }

    [Fact]
    public void TheEscapeMenuLeavesTheBattleForTheMasterRoom()
    {
        Loaded();
        BattleManager._instance.battleData = TwoUnits();
        BattleManager._instance.HardInitUnits();
        PlayerController._instance.playerId = PlayerController._instance.currentUnitId = 1;
        Input.TapKey(KeyCode.Escape);
        PlayerLoop.Frame(0.02f);
        Assert.True(GameObject.Find("UIManager/UICanvas/EscapeMenu").GetComponent<EscapeMenu>().showMe);
        GameObject.Find("UIManager/UICanvas/EscapeMenu/Leave").GetComponent<UnityEngine.UI.Button>().Click();
        PlayerLoop.Frame(0.02f);
        Assert.Equal("SALTMasterRoom", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("LevelManager"));
    }

    [Fact]
    public void TheCameraZoomsPansAndTurnsToTheNextSide()
    {
        Loaded();
        PlayerLoop.Advance(0.5f);
        LevelCameraManager cam = LevelCameraManager._instance;
        float distance = cam.distance;
        Input.SetScroll(new Vector2(0, 1));
        PlayerLoop.Frame(0.02f);
        Assert.True(cam.distance < distance);
        Vector3 target = cam.target;
        Input.mousePosition = new Vector3(Screen.width - 1, Screen.height / 2f, 0);
        PlayerLoop.Frame(0.02f);
        Assert.True(cam.target.x > target.x);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Input.SetMouseButton(1, true);
        for (int i = 0; i < 5; i++)
        {
            Input.SetAxis("Mouse X", 3);
            PlayerLoop.Frame(0.02f);
        }
        Input.SetMouseButton(1, false);
        PlayerLoop.Advance(1f);
        float yaw = cam.transform.eulerAngles.y;
        Assert.True(yaw > 30f && Math.Abs(yaw - Math.Round(yaw / 60f) * 60f) < 1f, "yaw " + yaw);
    }

    [Fact]
    public void ADeployGhostInThePlanLookStandsOnTheTileItIsGiven()
    {
        Loaded();
        BattleManager._instance.battleData = TwoUnits();
        int before = BattleStage.exceptions.Count;
        GameObject deployGhost = UnityEngine.Object.Instantiate(BattleManager._instance.ghostPrefab, Vector3.zero, Quaternion.identity);
        var ghost = deployGhost.GetComponent<GhostManager>();
        ghost.battleUnit = BattleManager._instance.battleData.battleUnits[1];
        ghost.look = GhostManager.Look.Plan;
        ghost.color = Color.red;
        ghost.Start();
        ghost.gridPosition = HexGrid._instance.GetHighestTile(new HexCoordinates(1, 0));
        PlayerLoop.Frame(0.02f);
        Assert.Equal(HexCoordinates.ToWorldPosition(new HexCoordinates(1, 0, 3)), deployGhost.transform.position);
        Assert.NotNull(deployGhost.transform.Find("Model"));
        Assert.DoesNotContain(BattleStage.exceptions.Skip(before), e => e.Contains("Ghost") || e.Contains("UnitLooks"));
    }
}
