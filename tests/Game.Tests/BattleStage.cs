using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Battle scene as the client loads it: the host's scenes and prefabs, the "Settings" and "Clients"
/// objects kept from the master room, the scene load, then TyrantGameAndLobbyClient.BattleInit with an
/// offline lobby. The lobby client's master-room Start is not run: its prefab fields are loaded as it loads them.
/// </summary>
public static class BattleStage
{
    public static readonly List<string> exceptions = new List<string>();

    static BattleStage()
    {
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Exception) exceptions.Add(text + "\n" + stack);
        };
    }

    /// <summary>A hexagon of radius 3 around (0,0) at height 1, with (1,0) raised to 3.</summary>
    public static HexCellDataList Map()
    {
        var cells = new List<HexCellData>();
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
                if (Math.Abs(x) + Math.Abs(z) + Math.Abs(x + z) <= 6)
                    cells.Add(new HexCellData { coordinates = new HexCoordinates(x, z, x == 1 && z == 0 ? 3 : 1), color = Color.green });
        return new HexCellDataList(cells);
    }

    /// <summary>
    /// Resets the loop, loads the Battle scene and, in the first fixed step after it is built (where the lobby
    /// client's FixedUpdate does it), runs BattleInit; returns the lobby client. Its exception, if any, is kept in
    /// <see cref="initFault"/>.
    /// </summary>
    public static TyrantGameAndLobbyClient Load(HexCellDataList map, BattleSerializable battle, int playerId, OfflineLobby offline)
    {
        PlayerLoop.Reset();
        exceptions.Clear();
        initFault = null;
        Scenes.Register();
        var settings = new GameObject("Settings", typeof(MasterSettings), typeof(PersistentData));
        settings.GetComponent<MasterSettings>().gameSettings.mapSize = 3;
        var clients = new GameObject("Clients", typeof(PersistentData));
        var tlc = clients.AddComponent<TyrantGameAndLobbyClient>();
        tlc.enabled = false;
        tlc.gameSettings = offline.gameSettings;
        tlc.hexGridData = map;
        tlc.battleData = battle;
        tlc.playerId = playerId;
        tlc.isGameStarted = true;
        Set(tlc, "offline", offline);
        foreach (string part in new[] { "playerController", "cursorManager", "playerUI", "clientHelper", "debugMultiplayer", "initializer" })
        {
            string name = char.ToUpper(part[0]) + part.Substring(1);
            Set(tlc, part + "Prefab", Resources.Load("Prefab/BattleComponents/" + name) as GameObject);
        }
        clients.AddComponent<Driver>();
        SceneManager.LoadScene("Battle");
        PlayerLoop.Frame(0.02f);
        return tlc;
    }

    public static Exception initFault;
    /// <summary>How many exceptions were logged from the scene load to the end of BattleInit.</summary>
    public static int loggedByInit;

    /// <summary>Runs the lobby client's BattleInit once the battle scene's LevelManager is there.</summary>
    class Driver : MonoBehaviour
    {
        void FixedUpdate()
        {
            var tlc = GetComponent<TyrantGameAndLobbyClient>();
            if (tlc.isGameInitialized || initFault != null || GameObject.Find("LevelManager") == null) return;
            try
            {
                typeof(TyrantGameAndLobbyClient).GetMethod("BattleInit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tlc, null);
            }
            catch (TargetInvocationException e)
            {
                initFault = e.InnerException;
            }
            loggedByInit = exceptions.Count;
            // These battles have no bots: LocalBots.Play waits for offline play (issue 8).
            BattleManager._instance.bots = null;
        }
    }

    /// <summary>Points the mouse at the tile through the main camera and clicks there (the host's `tile X Z`), then runs the frame.</summary>
    public static void ClickTile(int x, int z)
    {
        BattleCommands.Tile(x + " " + z);
        PlayerLoop.Frame(1f / 60f);
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}
