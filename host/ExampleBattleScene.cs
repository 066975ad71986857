// The "ExampleBattle" scene (the master room's Demo) as Unity would load it: a "Settings" of its own, the Battle
// scene's objects, a demo battle on the default map (two players of two units each, both played here: the debug
// key switches the player), the battle components that BattleInit adds to an offline battle, and the
// DebugController panel (a battle state file saved with Save and loaded with Load; Reset reloads the demo).
using UnityEngine;

public static class ExampleBattleScene
{
    public static void Build()
    {
        new GameObject("Settings").AddComponent<MasterSettings>();
        BattleScene.Build();

        // The demo battle is the scene's data: made with the base content, which "Settings" loads again on Awake.
        MasterSettings.LoadContent(ContentSource.Base.folder);
        var rules = new GameSettings();
        var lobby = new GameLobbyXML();
        lobby.ServerInit();
        lobby.AddRandomTeam();
        lobby.AddRandomTeam();
        foreach (string name in new[] { "Player 1", "Player 2" })
        {
            var seat = new TyrantServerClient(null);
            seat.clientName = name;
            int player = lobby.AddPlayerToLobby(seat);
            lobby.ForceMovePlayer(player, lobby.activePlayableTeams[player].teamType);
            lobby.AddUnitIfAllowed(player, JobUtility.JobEnum.Brawler, GenderUtility.GenderEnum.MALE, rules);
            lobby.AddUnitIfAllowed(player, JobUtility.JobEnum.Spatulamancer, GenderUtility.GenderEnum.FEMALE, rules);
        }
        BattleManager bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
        bm.battleData = lobby.BuildBattle(rules);

        Component("Initializer");
        Component("CursorManager");
        PlayerController pc = Component("PlayerController").GetComponent<PlayerController>();
        Component("DebugMultiplayer");
        Object.Instantiate(Resources.Load("Prefab/BattleComponents/PlayerUI") as GameObject, GameObject.Find("UIManager/UICanvas").transform).name = "PlayerUI";
        GameObject courier = GameObject.Find("PlayerLevelCourier");
        SinglePlayerLevelCourier spc = courier.AddComponent<SinglePlayerLevelCourier>();
        spc.pc = pc;
        courier.GetComponent<CourierUnityHolder>().plc = spc;

        DebugController debug = SceneUI.Node(null, "DebugController").AddComponent<DebugController>();
        Transform panel = SceneUI.Canvas(debug.transform, "Canvas").transform;
        SceneUI.Field(panel, "SavedFilePath");
        SceneUI.Button(panel, "Save", "Save", debug.SaveBattleButton);
        SceneUI.Button(panel, "Load", "Load", debug.LoadBattleButton);
        SceneUI.Button(panel, "Reset", "Reset", debug.ResetSceneButton);
    }

    // A battle component from Prefab/BattleComponents, named as BattleInit names it.
    static GameObject Component(string name)
    {
        GameObject go = Object.Instantiate(Resources.Load("Prefab/BattleComponents/" + name) as GameObject);
        go.name = name;
        return go;
    }
}
