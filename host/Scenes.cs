// The scenes that the game loads by name, built as Unity would load them: the objects that the code finds by
// name, with their components; and the prefabs it loads from Resources.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        ChatPrefabs.Register();
        LobbyPrefabs.Register();
        SceneManager.RegisterScene("SALTMasterRoom", MasterRoomScene.Build);
        SceneManager.RegisterScene("Server", Server);
        SceneManager.RegisterScene("LobbyServer", LobbyServer);
        SceneManager.RegisterScene("Battle", BattleScene.Build);
        SceneManager.RegisterScene("GameRunner", GameRunnerScene.Build);
        SceneManager.RegisterScene("ExampleBattle", ExampleBattleScene.Build);
        BattlePrefabs.Register();
    }

    // The matchmaking and chat servers.
    static void Server()
    {
        new GameObject("Settings").AddComponent<MasterServerSettings>();
        GameObject servers = new GameObject("Servers");
        servers.AddComponent<TyrantChatServer>();
        servers.AddComponent<TyrantMatchMakingServer>();
    }

    // The game-and-lobby server that the matchmaking server starts: its matchmaking client starts before the manager.
    static void LobbyServer()
    {
        GameObject settings = new GameObject("Settings");
        settings.AddComponent<MasterSettings>();
        settings.AddComponent<MasterServerSettings>();
        GameObject lobby = new GameObject("LobbyServer");
        lobby.AddComponent<TyrantMatchMakingLobbyClient>();
        lobby.AddComponent<LobbyServerManager>();
        lobby.AddComponent<TyrantGameAndLobbyServer>();
    }
}
