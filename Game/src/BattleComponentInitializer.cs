/*
 * When the scene starts, collects the battle components on the objects named LevelManager,
 * PlayerController and DebugMultiplayer, skipping any name that is not in the scene, and
 * initializes them in two passes. Every collected component gets PreInit before any gets Init, and
 * hasInitialized stops a second Start from repeating the work.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleComponentInitializer : MonoBehaviour
{
    public List<IBattleComponent> battleComponents;
    public bool hasInitialized;

    public void Awake()
    {
        battleComponents = new List<IBattleComponent>();
    }

    public void Start()
    {
        if (hasInitialized)
        {
            return;
        }

        GameObject playerController = GameObject.Find("PlayerController");
        GameObject levelManager = GameObject.Find("LevelManager");
        GameObject debugMultiplayerController = GameObject.Find("DebugMultiplayer");
        if (levelManager != null)
        {
            // The list order is battle manager, then player controller, then debug multiplayer
            // controller, and both passes call them in that order.
            battleComponents.Add(levelManager.GetComponent<BattleManager>());
        }

        if (playerController != null)
        {
            battleComponents.Add(playerController.GetComponent<PlayerController>());
        }
        if(debugMultiplayerController!=null)
        {
            battleComponents.Add(debugMultiplayerController.GetComponent<DebugMultiplayerController>());
        }

        foreach (var bc in battleComponents)
        {
            bc.PreInit();
        }
        foreach (var bc in battleComponents)
        {
            bc.Init();
        }
        hasInitialized = true;
    }
}
