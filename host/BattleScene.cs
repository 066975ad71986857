// The "Battle" scene as Unity would load it: the objects the battle code finds by name or path, with their
// components and the inspector values it reads. The battle components themselves (PlayerController,
// CursorManager, PlayerUI...) come from Prefab/BattleComponents when TyrantGameAndLobbyClient.BattleInit runs.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build lays the objects out in a fixed order. ExampleBattleScene and GameRunnerScene call it
/// first and then find "LevelManager", "UIManager/UICanvas" and "PlayerLevelCourier" by name, so
/// these names must stay as they are.
/// </summary>
public static class BattleScene
{
    public static void Build()
    {
        // The UI tree comes first. ExampleBattleScene later instantiates PlayerUI under its
        // "UIManager/UICanvas".
        UI();

        new GameObject("LevelManager", typeof(BattleManager));
        var grid = new GameObject("Hex Grid");
        // The mesh wakes before the grid, which triangulates the default map in its Awake.
        var mesh = BattlePrefabs.Child(grid, "Hex Mesh", typeof(HexMesh));
        // Only the mesh child carries the "Tile" tag; the "Hex Grid" parent keeps the default tag.
        mesh.tag = "Tile";
        // AddComponent runs Awake at once on an active object, so this line must stay after the
        // mesh child has been made.
        grid.AddComponent<HexGrid>();

        // These containers are bare, named objects with no components of their own.
        foreach (string container in new[] { "Units", "Effects", "MapObjects", "LingeringParticles", "Fog" })
            new GameObject(container);
        var tileVisuals = new GameObject("TileVisuals");
        // Each layer is a child of "TileVisuals", so its path is "TileVisuals/CastTiles",
        // "TileVisuals/RangeTiles" or "TileVisuals/Premove".
        foreach (string layer in new[] { "CastTiles", "RangeTiles", "Premove" })
            BattlePrefabs.Child(tileVisuals, layer);

        // The cursor's sprite frames: 0 a hex, 1 a half hex, 2 a triangle.
        var cursor = new GameObject("CursorObject", typeof(SpriteRenderer), typeof(SmoothPosition), typeof(EntityDisplaySprite));
        cursor.GetComponent<SmoothPosition>().smooth = 0.3f;
        // The array order is the frame number given above, so reordering these loads swaps the
        // cursor's shapes.
        cursor.GetComponent<EntityDisplaySprite>().sprites = new[]
        {
            Resources.Load<Sprite>("Sprites/Cursor hex"), Resources.Load<Sprite>("Sprites/Cursor half hex"), Resources.Load<Sprite>("Sprites/Cursor triangle")
        };
        // A white tint at 0.35 alpha. No sprite is given to it here.
        new GameObject("MyUnitCursor", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.35f);
        // The holder starts with no courier. ExampleBattleScene adds a SinglePlayerLevelCourier
        // and stores it in the holder's plc.
        new GameObject("PlayerLevelCourier", typeof(CourierUnityHolder));

        // The camera is made last. The pointer is then centred, for example at (640, 360, 0) in a
        // 1280×720 window.
        MainCamera();
        // The pointer rests in the middle of the window, away from the edges that pan the camera.
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
    }

    static void MainCamera()
    {
        var go = new GameObject("Main Camera", typeof(Camera));
        // The "MainCamera" tag is what Unity's Camera.main looks for.
        go.tag = "MainCamera";
        // A 50 degree downward tilt, which lies between the yMinLimit of 25 and the yMaxLimit of
        // 85 set below.
        go.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
        LevelCameraManager orbit = go.AddComponent<LevelCameraManager>();
        go.AddComponent<BattleCommands.Pointer>();
        // The starting distance of 22 lies between distanceMin 6 and distanceMax 40.
        orbit.distance = 22f;
        orbit.distanceMin = 6f;
        orbit.distanceMax = 40f;
        orbit.zoomSpeed = 10f;
        orbit.xSpeed = 0.2f;
        orbit.ySpeed = 2f;
        orbit.yMinLimit = 25f;
        orbit.yMaxLimit = 85f;
        orbit.cameraLockOnRotation = 60f;
        orbit.cameraSmooth = 0.25f;
        orbit.turnLerpSpeed = 0.25f;
        orbit.maxFlickFrames = 10f;
        orbit.minFlickStrength = 2f;
        orbit.edgeBoundary = 2f;
        orbit.edgeSpeed = 0.25f;
    }

    static void UI()
    {
        // Every UI object below hangs from this canvas, whose path is "UIManager/UICanvas".
        var canvas = BattlePrefabs.Child(new GameObject("UIManager"), "UICanvas", typeof(RectTransform), typeof(Canvas));

        var numbers = BattlePrefabs.Child(canvas, "CombatNumbers", typeof(RectTransform));
        BattlePrefabs.Child(numbers, "Ability", typeof(RectTransform));
        BattlePrefabs.Child(numbers, "TimeDamage", typeof(RectTransform));
        BattlePrefabs.Child(canvas, "AboveUnitPanels", typeof(RectTransform));
        BattlePrefabs.Child(canvas, "TurnListPanel", typeof(RectTransform));

        var scoreboard = BattlePrefabs.Child(canvas, "Scoreboard", typeof(Image), typeof(ScoreboardManager));
        var view = BattlePrefabs.Child(scoreboard, "score view", typeof(RectTransform));
        // The score rows' container ends up at "Scoreboard/score view/Viewport/scoreEntries".
        BattlePrefabs.Child(BattlePrefabs.Child(view, "Viewport", typeof(RectTransform)), "scoreEntries", typeof(RectTransform));

        var tooltip = BattlePrefabs.Child(BattlePrefabs.Child(canvas, "Tooltip Panel", typeof(RectTransform)), "Tooltip", typeof(PanelUIThing), typeof(Tooltip));
        BattlePrefabs.Child(tooltip, "Background", typeof(Image));
        BattlePrefabs.Child(tooltip, "Icon", typeof(Image));
        // Each label is a direct child of "Tooltip", beside its "Background" and "Icon".
        foreach (string text in new[] { "Name", "TooltipDescription", "TooltipProperties", "Cooldown" })
            BattlePrefabs.Label(tooltip, text);

        var escape = BattlePrefabs.Child(canvas, "EscapeMenu", typeof(Image), typeof(EscapeMenu));
        var leave = BattlePrefabs.Child(escape, "Leave", typeof(Image), typeof(Button));
        BattlePrefabs.Label(leave, "Text", "Leave game");
        // A persistent listener, as the inspector would store it, so the Leave button calls the
        // EscapeMenu on its parent.
        leave.GetComponent<Button>().onClick.AddPersistentListener(escape.GetComponent<EscapeMenu>().LeaveGameButton);

        BattlePrefabs.Label(BattlePrefabs.Child(canvas, "CursorCoordinates", typeof(RectTransform)), "Text");
        BattlePrefabs.Label(BattlePrefabs.Child(canvas, "BigLetters", typeof(RectTransform)), "Text");
        // A red overlay at 0.15 alpha.
        BattlePrefabs.Child(canvas, "RedScreen", typeof(Image)).GetComponent<Image>().color = new Color(1f, 0f, 0f, 0.15f);
    }
}
