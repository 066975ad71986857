/*
 * Escape-menu handler: before returning to the master room, it asks a DebugMultiplayer object, if
 * one exists, to send the game logs.
 */
using UnityEngine;
using GameCommons;

public class EscapeMenu : OverridableUIThing
{
    public void LeaveGameButton()
    {
        // shut down debug logging here before leaving
        GameObject debugMultiplayer = GameObject.Find("DebugMultiplayer");
        if (debugMultiplayer != null)
        {
            debugMultiplayer.GetComponent<DebugMultiplayerController>().SendGameLogs(true);
        }

        SceneMaster.GoToMasterRoom();
    }
}
