// The "GameRunner" scene (the replay of downloaded game logs) as Unity would load it: the Battle scene's objects,
// with the networked client helper that the replayed requests and server messages go through, the debug overlay,
// the TestRunner (the level manager's inspector reference to it) and, last, the initializer that starts the battle
// components once the runner has loaded the logged state. "Settings" and "Clients" come from the master room.
using UnityEngine;

public static class GameRunnerScene
{
    public static void Build()
    {
        BattleScene.Build();
        BattleManager bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
        bm.isNetworkedClient = true;
        new GameObject("ClientHelper", typeof(SaltGameClientHelper));
        Object.Instantiate(Resources.Load("Prefab/BattleComponents/DebugMultiplayer") as GameObject).name = "DebugMultiplayer";
        bm.testRunner = new GameObject("TestRunner").AddComponent<TestRunner>();
        new GameObject("Initializer", typeof(BattleComponentInitializer));
    }
}
