using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("player loop")]
public class BattleScreenTests : IDisposable
{
    public void Dispose() { PlayerLoop.Reset(); }

    static string[] Faults(int count = -1)
    {
        return BattleStage.exceptions.Take(count < 0 ? BattleStage.exceptions.Count : count).Where(e => !e.Contains("NotImplementedException")).ToArray();
    }

    // The Battle scene after the client's BattleInit: a battle on the test map between the player's units (in the
    // first team) and one Brawler of another player on each other team (no bots), through the first countdown to
    // the deployment.
    static BattleManager Deployment(bool fog, params JobUtility.JobEnum[] jobs) { return Deployment(fog, 2, jobs); }

    static BattleManager Deployment(bool fog, int teams, params JobUtility.JobEnum[] jobs)
    {
        MasterSettings.LoadContent(ContentSource.Base.folder);
        var gs = new GameSettings { fogOfWar = fog, teams = teams };
        var offline = new OfflineLobby(gs, BattleStage.Map(), "You");
        foreach (var job in jobs) offline.lobby.AddUnitIfAllowed(offline.playerId, job, GenderUtility.GenderEnum.MALE, gs);
        for (int team = 1; team < teams; team++)
        {
            int other = offline.lobby.AddPlayerToLobby(new TyrantServerClient(null));
            offline.lobby.ForceMovePlayer(other, offline.lobby.activePlayableTeams[team].teamType);
            offline.lobby.AddUnitIfAllowed(other, JobUtility.JobEnum.Brawler, GenderUtility.GenderEnum.MALE, gs);
        }
        BattleStage.Load(BattleStage.Map(), offline.lobby.BuildBattle(gs), offline.playerId, offline);
        EndCountdown();
        return BattleManager._instance;
    }

    // Ends the running countdown (as the debug tools do) and runs a step.
    static void EndCountdown()
    {
        BattleManager._instance.sim.minimumMoveTimer = 1;
        PlayerLoop.Frame(0.02f);
    }

    static BattleUnitSerializable Mine(int index = 0) => BattleManager._instance.battlePlayers[PlayerController._instance.playerId].units[index];
    static BattleUnitSerializable Theirs() => BattleManager._instance.battleData.battleUnits.Values.Last();

    // The player's units are deployed by clicks on free tiles of their area, the others' by the simulation;
    // then the fight begins with the player's first unit to act.
    static void Fight()
    {
        var sim = BattleManager._instance.sim;
        var mine = BattleManager._instance.battlePlayers[PlayerController._instance.playerId].units;
        foreach (var unit in mine)
            BattleStage.ClickTile(sim.FreeDeployTiles(unit.unitId)[0].X, sim.FreeDeployTiles(unit.unitId)[0].Z);
        foreach (var unit in BattleManager._instance.battleData.battleUnits.Values.Except(mine).ToList())
            Assert.True(sim.DeployUnit(unit.unitId, sim.FreeDeployTiles(unit.unitId)[0], DirectionUtility.sideHexagonDirections.west));
        EndCountdown();
        EndCountdown();
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < 500, "stuck in " + BattleManager._instance.battleData.levelPhase);
            PlayerLoop.Frame(0.02f);
        }
    }

    static void Key(KeyCode key)
    {
        Input.TapKey(key);
        PlayerLoop.Frame(0.02f);
    }

    [Fact]
    public void ClicksDeployTheUnitsAndQueueTheOrdersTheCourierSends()
    {
        BattleManager bm = Deployment(false, JobUtility.JobEnum.Brawler, JobUtility.JobEnum.Spatulamancer);
        HexCoordinates tile = bm.sim.FreeDeployTiles(Mine().unitId)[0];
        Input.mousePosition = BattleCommands.ScreenPoint(tile.X, tile.Z);
        PlayerLoop.Frame(0.02f);
        // The unit to deploy follows the cursor as a ghost in the plan look.
        Assert.Equal(HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(tile)), PlayerController._instance.deployGhost.transform.position);
        Assert.NotNull(PlayerController._instance.deployGhost.transform.Find("Model"));
        Fight();
        Assert.Equal(new[] { tile.X, tile.Z }, new[] { Mine().gridX, Mine().gridZ });
        Assert.Equal(DirectionUtility.sideHexagonDirections.east, Mine().hexDirection);
        Assert.Equal(new[] { Mine().unitId, Theirs().unitId, Mine(1).unitId }, bm.battleData.unitTurnOrder);
        // The first unit is selected and aims its first ability: its range is drawn.
        Assert.Equal(Mine().unitId, PlayerController._instance.currentUnitId);
        Assert.NotNull(GameObject.Find("TileVisuals/RangeTiles/range tiles"));
        Assert.True(BattleCommands.Hover("UIManager/UICanvas/PlayerUI/Tooltips/abilityOne"));
        Assert.Equal("Slam", GameObject.Find("UIManager/UICanvas/Tooltip Panel/Tooltip/Name").GetComponent<UnityEngine.UI.Text>().text);

        // Space skips the turn: the order goes at once, and the unit acts.
        Key(KeyCode.Space);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(BattleUnitSerializable.UnitAction.skip, Mine().lastAction.action);
        Assert.Equal(Mine().unitId, bm.battleData.unitTurnOrder.Last());
        // A click on the selected unit's own tile queues a turn toward the side clicked (east); X cancels it.
        Key(KeyCode.Alpha2);
        Assert.Equal(Mine(1).unitId, PlayerController._instance.currentUnitId);
        BattleStage.ClickTile(Mine(1).gridX, Mine(1).gridZ);
        Assert.Equal(BattleUnitSerializable.UnitAction.FACE, Mine(1).premove.action);
        Assert.Equal(DirectionUtility.sideHexagonDirections.east, Mine(1).premove.moveDirection.endTileFacing);
        Key(KeyCode.X);
        Assert.Null(Mine(1).premove);
        // Q aims the first unit's first ability (Slam); a click on a tile in its range queues it, with its preview.
        Key(KeyCode.Alpha1);
        Key(KeyCode.Q);
        BattleStage.ClickTile(Mine().gridX + 1, Mine().gridZ);
        Assert.Equal(BattleUnitSerializable.UnitAction.abilityOne, Mine().premove.action);
        Assert.Empty(Faults());
        // The selection has moved on to the next unit (autoSwitchUnits): back on the first, X cancels its order.
        Assert.Equal(Mine(1).unitId, PlayerController._instance.currentUnitId);
        Key(KeyCode.Alpha1);
        Key(KeyCode.X);
        Assert.Null(Mine().premove);
        // Bled to death on its turn while the first unit stands, it is a ghost: a click on a neighbouring tile queues its step.
        Mine(1).health = 0.1f;
        Assert.True(bm.sim.AddToMoveQueue(Theirs().unitId, new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(DirectionUtility.sideHexagonDirections.west)), false));
        Until(() => bm.battleData.IsGhost(Mine(1)) && bm.sim.minimumMoveTimer <= 0);
        Key(KeyCode.Alpha2);
        BattleStage.ClickTile(Mine(1).gridX, Mine(1).gridZ + 1);
        Assert.Equal(BattleUnitSerializable.UnitAction.move, Mine(1).premove.action);
        Assert.Equal(new HexCoordinates(Mine(1).gridX, Mine(1).gridZ + 1), Mine(1).premove.GhostStepFrom(Mine(1).BodyTile()));
        Assert.NotNull(GameObject.Find("TileVisuals/Premove/ghost step " + Mine(1).unitId));
    }

    // Three teams: the player's only unit bleeds to death and the other two fight on. Still selected, it has no
    // order to aim: a click on its tile sends nothing.
    [Fact]
    public void APlayerWhoseTeamIsDownWatchesTheOthersFightOn()
    {
        BattleManager bm = Deployment(false, 3, JobUtility.JobEnum.Brawler);
        Fight();
        Mine().health = 0.1f;
        Until(() => GameObject.Find("UIManager/UICanvas/AboveUnitPanels/" + Mine().unitId) == null);
        Assert.NotEqual(BattleSerializable.LevelPhaseType.VICTORY_FINAL, bm.battleData.levelPhase);
        Assert.False(bm.battleData.IsGhost(Mine()));
        Key(KeyCode.Alpha1);
        BattleStage.ClickTile(Mine().gridX, Mine().gridZ);
        Assert.Null(Mine().premove);
        Assert.Empty(Faults());
    }

    // An ability that steps its unit along the move, then hits every other unit for 12 and heals its own for 5.
    public class StepAndStrike : AbilityInstance
    {
        public override System.Collections.Generic.List<MiniEvent> Execute(BattleSimulation sim, Move move)
        {
            MiniEvent step = new MiniEvent(), hit = new MiniEvent();
            BattleRules.MoveEntity(sim.battleData, parent, move.moveDirection.newHexCoordinates(BattleRules.Tile(parent)), MoveType.LINEAR, step);
            foreach (var unit in sim.battleData.battleUnits.Values.Where(unit => unit != parent)) BattleRules.Damage(sim.battleData, unit, 12, parent.unitId, hit);
            BattleRules.Damage(sim.battleData, parent, -5, parent.unitId, hit);
            return new System.Collections.Generic.List<MiniEvent> { step, hit };
        }
    }

    // The text of the number named "<unit id> <turn> <kind>" (this turn's) in the container; null when there is none.
    static string Number(GameObject container, BattleUnitSerializable unit, string kind = "leader")
    {
        Transform canvas = container.transform.Find(unit.unitId + " " + BattleManager._instance.battleData.turnCounter + " " + kind);
        return canvas == null ? null : canvas.GetComponentInChildren<CombatNumber>().damageText.text;
    }

    [Fact]
    public void ATurnsMiniEventsReachTheViewsInOrderOverItsWindow()
    {
        BattleManager bm = Deployment(false, JobUtility.JobEnum.Brawler);
        Fight();
        BattleUnitSerializable mine = Mine(), theirs = Theirs();
        Key(KeyCode.Space);
        // The other player's order, as the courier brings it: a step east, a hit and a heal.
        theirs.abilityOne = new StepAndStrike { id = AbilityUtility.AbilityEnum.Slam, abilityPos = 1, parent = theirs };
        theirs.health = 90;
        Assert.True(bm.sim.AddToMoveQueue(theirs.unitId, new Move(BattleUnitSerializable.UnitAction.abilityOne, new MoveDirection(1, 0, DirectionUtility.sideHexagonDirections.east)), false));
        Transform body = GameObject.Find("Units/" + theirs.unitId).transform;
        float from = body.position.x, to = HexCoordinates.ToWorldPosition(new HexCoordinates(theirs.gridX + 1, theirs.gridZ)).x;
        Until(() => bm.sim.lastActingTurn == 2 && bm.sim.moveTimer > bm.sim.minimumMoveTimerMax / 4);
        // The step glides over the first half of the window; the numbers come when the window is over.
        Assert.InRange(body.position.x, from + 0.1f, to - 0.1f);
        Assert.Null(Number(bm.abilityCombatNumberContainer, mine));
        Until(() => bm.sim.minimumMoveTimer <= 0);
        Assert.Equal(to, body.position.x, 3);
        Assert.Equal("12", Number(bm.abilityCombatNumberContainer, mine));
        Assert.Equal("5", Number(bm.abilityCombatNumberContainer, theirs, "healing"));
        // The scoreboard shows while its key is held.
        Input.SetKey(KeyCode.BackQuote, true);
        PlayerLoop.Frame(0.02f);
        Input.SetKey(KeyCode.BackQuote, false);
        Assert.True(bm.scoreboardManager.showMe);
        Assert.Equal("12.0", GameObject.Find("UIManager/UICanvas/Scoreboard/score view/Viewport/scoreEntries/" + theirs.unitId + "/Damage").GetComponent<UnityEngine.UI.Text>().text);
        // The turn list has the player's unit, the one waiting now, first, and its timer bar is full; it bleeds time, shown in red.
        Until(() => Number(bm.timeDamageCombatNumberContainer, mine) != null);
        Assert.Equal(1f, ((RectTransform)GameObject.Find("UIManager/UICanvas/TurnTimer/Bar/Fill").transform).anchorMax.x, 2);
        Assert.Equal("You", GameObject.Find("UIManager/UICanvas/TurnListPanel").transform.Cast<Transform>()
            .OrderBy(row => -((RectTransform)row).anchoredPosition.y).First().GetComponentInChildren<UnityEngine.UI.Text>().text);
        // Bled to death: after its window the body lies on its tile without its panels, and the battle is won.
        mine.health = 0.1f;
        Until(() => GameObject.Find("UIManager/UICanvas/AboveUnitPanels/" + mine.unitId) == null);
        Assert.Equal(BattleSerializable.LevelPhaseType.VICTORY_FINAL, bm.battleData.levelPhase);
        Assert.True(bm.sim.moveTimer >= bm.sim.minimumMoveTimerMax);
        Assert.Equal(AnimationType.DEATH, bm.getBattleUnitManager(mine.unitId).currentAnimation);
        Assert.Equal(HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(mine.BodyTile())), GameObject.Find("Units/" + mine.unitId).transform.position);
        Assert.Empty(Faults());
    }

    [Fact]
    public void FogHidesAnEnemyOutOfSightAndItsNumbersAndTheSpatulamancerDivinesWhatItPlans()
    {
        BattleManager bm = Deployment(true, JobUtility.JobEnum.Spatulamancer);
        Fight();
        BattleUnitSerializable theirs = Theirs();
        BattleUnitManager body = bm.getBattleUnitManager(theirs.unitId);
        HexCoordinates tile = new HexCoordinates(theirs.gridX, theirs.gridZ);
        Assert.True(body.visible);
        // Short-sighted, the player's unit sees only its neighbours: the enemy, three tiles away, is hidden.
        Mine().visionCircleRadius = 1;
        Key(KeyCode.Space);
        PlayerLoop.Frame(0.02f);
        Assert.DoesNotContain(tile, PlayerController._instance.visibleTiles);
        Assert.False(body.visible);
        Assert.All(body.gameObject.GetAllComponentsInChildren<SkinnedMeshRenderer>(), r => Assert.False(r.enabled));
        Assert.True(PlayerController._instance.fogObjects[tile].activeSelf);
        Assert.Contains(tile, PlayerController._instance.fogVeil.hidden);
        Assert.NotEmpty(PlayerController._instance.fogVeil.GetComponent<MeshFilter>().sharedMesh.triangles);
        Assert.True(bm.getBattleUnitManager(Mine().unitId).visible);
        // Its time damage is shown where it is not seen: not at all.
        Until(() => Number(bm.timeDamageCombatNumberContainer, theirs) != null);
        Assert.All(bm.timeDamageCombatNumberContainer.transform.Find(theirs.unitId + " " + bm.battleData.turnCounter + " leader").gameObject
            .GetAllComponentsInChildren<CanvasRenderer>(), r => Assert.Equal(0f, r.GetAlpha()));

        // In sight again after its turn, it plans its next while the player's unit waits; dwelling on it, the
        // Spatulamancer divines that plan.
        Mine().visionCircleRadius = 4;
        Move skip = new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(DirectionUtility.sideHexagonDirections.east));
        Assert.True(bm.sim.AddToMoveQueue(theirs.unitId, skip, false));
        Until(() => bm.battleData.unitTurnOrder[0] == Mine().unitId);
        Assert.True(bm.sim.AddToMoveQueue(theirs.unitId, skip, false));
        Input.mousePosition = BattleCommands.ScreenPoint(tile.X, tile.Z);
        PlayerLoop.Advance(0.5f);
        Assert.True(body.visible);
        Assert.True(PlayerController._instance.divination.TurnEnded(theirs.unitId));
        Assert.Empty(Faults());
    }

    [Fact]
    public void TheMapIsBuiltFromTheMapDataWithItsHeights()
    {
        Deployment(false, JobUtility.JobEnum.Brawler);
        HexGrid grid = HexGrid._instance;
        Assert.Equal(37, grid.cells.Count);
        Assert.Equal(3, grid.GetHighestTile(new HexCoordinates(1, 0)).Height);
        Assert.Equal(1.5f, grid.cells[new HexCoordinates(1, 0)].transform.localPosition.y, 3);
        Assert.Equal(0.5f, grid.cells[new HexCoordinates(-2, 1)].transform.localPosition.y, 3);
        Assert.Equal(1.5f, grid.GroundY(HexCoordinates.ToWorldPosition(new HexCoordinates(1, 0)), 0), 3);
        Assert.NotEmpty(GameObject.Find("Hex Grid/Hex Mesh").GetComponent<MeshCollider>().sharedMesh.triangles);
        // A spell range with a minimum reaches the tiles from the minimum to the maximum.
        Assert.Equal(new[] { 2, 3 }, grid.GetSpellRange(new HexCoordinates(0, 0), 2, 3, 9, 9).Values.Distinct().OrderBy(range => range));
        // A tile placed again replaces the old one, object and all; a negative height takes the tile away.
        int objects = grid.transform.childCount;
        grid.CreateCellFromHexCoordAndAddToCellList(new HexCoordinates(2, 0, 2), Color.red);
        grid.CreateCellAndAddToCellList(0, 0, 1, Color.red);
        Assert.Equal(objects, grid.transform.childCount);
        grid.CreateCellFromHexCoordAndAddToCellList(new HexCoordinates(2, 0, -1), Color.red);
        Assert.Equal(objects - 1, grid.transform.childCount);
        Assert.False(grid.cells.ContainsKey(new HexCoordinates(2, 0)));
    }

    [Fact]
    public void TheScenesLookupsAreSatisfied()
    {
        Deployment(false, JobUtility.JobEnum.Brawler);
        Assert.True(BattleStage.initFault == null || BattleStage.initFault is NotImplementedException, "" + BattleStage.initFault);
        Assert.True(Faults(BattleStage.loggedByInit).Length == 0, string.Join("\n\n", Faults(BattleStage.loggedByInit)));
        Assert.Equal(37, PlayerController._instance.fogObjects.Count);
        Assert.NotNull(GameObject.Find("UIManager/UICanvas/PlayerUI/Tooltips/abilityOne"));
        Assert.NotNull(GameObject.Find("UIManager/UICanvas").GetComponent<TurnTimerView>());
    }

    [Fact]
    public void AClickOnATileThroughTheCameraReachesThatTile()
    {
        Deployment(false, JobUtility.JobEnum.Brawler);
        PlayerLoop.Advance(1f);
        BattleStage.ClickTile(1, 0);
        Assert.Equal(new HexCoordinates(1, 0), CursorManager._instance.hexCoordinatePosition);
        Assert.Equal(3, CursorManager._instance.hexCoordinatePosition.Height);
        BattleStage.ClickTile(-2, 1);
        Assert.Equal(new HexCoordinates(-2, 1), CursorManager._instance.hexCoordinatePosition);
        Assert.Equal(1, CursorManager._instance.hexCoordinatePosition.Height);
    }

    // The view's pieces take every kind their callers give them: a unit drawn by a turning sprite, an entity by a
    // plain one, an instant move, a ghost of a model of two meshes, a highlight whose flashing stops, a cooldown on a
    // button without a number, and a premove preview with no move.
    [Fact]
    public void TheViewsPiecesTakeEveryKindTheyAreGiven()
    {
        BattleManager bm = Deployment(false, JobUtility.JobEnum.Brawler);
        Fight();
        BattleUnitManager body = bm.getBattleUnitManager(Mine().unitId);
        var sprite = body.gameObject.AddComponent<EntityDisplaySpriteRotatable>();
        sprite.sprites = new Sprite[64];
        body.entityDisplay = sprite;
        body.is3D = false;
        PlayerLoop.Frame(0.02f);
        var plain = new GameObject("plain", typeof(EntityDisplaySprite)).AddComponent<EntityManager>();
        plain.Update();
        GameObject.DestroyImmediate(plain.gameObject);

        var mover = new GameObject("mover").AddComponent<Translator>();
        mover.SetUpInstantMove(new Vector3(3, 0, 4), 0);
        mover.Tick(20);
        Assert.Equal(new Vector3(3, 0, 4), mover.transform.localPosition);

        BattleUnitManager other = bm.getBattleUnitManager(Theirs().unitId);
        GameObject second = new GameObject("Second", typeof(MeshFilter), typeof(MeshRenderer));
        second.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        second.transform.SetParent(other.transform.Find("Model"), false);
        UnitLooks.Ghost(other, Color.white, 0f);
        Assert.NotNull(second.transform.Find("Second (shell)"));

        TileHighlights tiles = TileHighlights.Create(null, "flashing");
        tiles.flashes = true;
        tiles.Add(new HexCoordinates(0, 0), Color.red);
        Assert.True(TestGame.FramesUntil(() => tiles.FlashMix > 0f, 2f));
        tiles.flashes = false;
        PlayerLoop.Frame(0.02f);
        Assert.Equal(0f, tiles.FlashMix);

        var button = new GameObject("button").AddComponent<TooltipButton>();
        button.tooltipType = Tooltip.typeOfTooltip.ABILITY;
        button.abilityInstance = Mine().abilityOne;
        Mine().abilityOne.remainingCooldown = 2;
        button.Update();
        Assert.False(button.interactable);

        Mine().abilityOne.RefreshAttackOrPremovePreview(null, true, bm.battleData);
        Assert.NotNull(GameObject.Find("TileVisuals/Premove/premove ghost"));
        Assert.True(Faults().Length == 0, string.Join("\n\n", Faults().Take(2)));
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
        Deployment(false, JobUtility.JobEnum.Brawler);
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
        Deployment(false, JobUtility.JobEnum.Brawler);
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
    public void TheEscapeMenuLeavesTheBattleForTheMasterRoom()
    {
        Deployment(false, JobUtility.JobEnum.Brawler);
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
        Deployment(false, JobUtility.JobEnum.Brawler);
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
        // A frame too short for a fixed step turns it too.
        float turned = cam.xRotation;
        Input.SetAxis("Mouse X", 3);
        PlayerLoop.Frame((Time.fixedTime + Time.fixedDeltaTime - Time.time) / 2);
        Assert.NotEqual(turned, cam.xRotation);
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
}
