using UnityEngine;

/// <summary>
/// The sprites of a unit's look, kept on a prefab: 8 facing rows of frames in one array
/// (row r holds frames r * n to r * n + n - 1, n = length / 8).
/// </summary>
public class SpritesHolder : MonoBehaviour
{
    public Sprite[] defaultSprites;
}
