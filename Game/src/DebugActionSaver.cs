using UnityEngine;

/// <summary>
/// Keeps the battle messages of this client (on the DebugMultiplayer object) for the game logs.
/// </summary>
public class DebugActionSaver : MonoBehaviour
{
    public DebugActions das;

    void Awake()
    {
        das = new DebugActions();
    }

    public void AddDebugAction(ulong frame, DebugAction debugAction)
    {
        if (das == null)
        {
            das = new DebugActions();
        }
        das.Add(frame, debugAction);
    }
}
