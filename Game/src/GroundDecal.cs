using UnityEngine;

/// <summary>Marks an object whose sprite lies flat on the ground (the tile cursor); it holds no data of its own.</summary>
public class GroundDecal : MonoBehaviour
{
}
