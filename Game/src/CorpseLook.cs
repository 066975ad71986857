using UnityEngine;

/// <summary>Greys a dead unit's body once its death has been shown.</summary>
public class CorpseLook : MonoBehaviour
{
    public static readonly Color corpseColor = new Color(0.45f, 0.45f, 0.45f, 1f);

    private void Start()
    {
        EntityManager unit = GetComponent<EntityManager>();
        EntityDisplay3D display = unit != null ? unit.entityDisplay as EntityDisplay3D : null;
        if (display != null && display.skinnedMeshRenderer != null)
        {
            unit.ChangeColor(corpseColor);
        }
    }
}
