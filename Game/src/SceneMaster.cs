/*
 * Static scene switches, exposed to MoonSharp Lua scripts through the MoonSharpUserData attribute,
 * that each run PreTransition before loading a named scene. Exit logs and quits the application.
 * Some switches also destroy the Settings or Clients objects before loading.
 */
using MoonSharp.Interpreter;
using UnityEngine.SceneManagement;
using UnityEngine;

[MoonSharpUserData]
public class SceneMaster
{
    public static void GoToMasterRoom()
    {
        SceneMaster.PreTransition();
        // Clients is destroyed immediately, not at the end of the frame, so it is already gone
        // when LoadScene starts.
        GameObject.DestroyImmediate(GameObject.Find("Clients"));
        SceneManager.LoadScene("SALTMasterRoom");
    }
    public static void GoToDemo()
    {
        SceneMaster.PreTransition();
        GameObject.DestroyImmediate(GameObject.Find("Settings"));
        GameObject.DestroyImmediate(GameObject.Find("Clients"));
        SceneManager.LoadScene("ExampleBattle");
    }
    public static void GoToBattle()
    {
        SceneMaster.PreTransition();
        SceneManager.LoadScene("Battle");
    }
    public static void GoToMapEditor()
    {
        SceneMaster.PreTransition();
        SceneManager.LoadScene("Map Editor");
    }
    public static void GoToGameRunner()
    {
        SceneMaster.PreTransition();
        SceneManager.LoadScene("GameRunner");
    }
    static void PreTransition()
    {
        // Settings is removed here only when leaving the ExampleBattle scene; from other scenes it
        // is left in place.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("ExampleBattle"))
        {
            GameObject.DestroyImmediate(GameObject.Find("Settings"));
        }
    }
    public static void Exit()
    {
        Debug.Log("exiting");
        Application.Quit();
    }
}
