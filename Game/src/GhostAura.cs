using UnityEngine;

/// <summary>
/// The aura of a ghost: its colour, whether it is the ghost of the unit now being controlled, and
/// the body (corpse) it belongs to, if that still stands.
/// </summary>
public class GhostAura : MonoBehaviour
{
    public Color color = Color.white;
    public bool selected;
    public Transform body;

    /// <summary>Gives the ghost an aura of the colour (reusing one it already has).</summary>
    public static void Add(GameObject ghost, Color color)
    {
        GhostAura aura = ghost.GetComponent<GhostAura>();
        if (aura == null)
        {
            aura = ghost.AddComponent<GhostAura>();
        }
        aura.color = color;
    }
}
