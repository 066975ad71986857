using UnityEngine;

/// <summary>
/// A player's row in the lobby (the UnassignedPlayer and TeamPlayer prefabs): whose row it is.
/// </summary>
public class UnassignedLobbyPlayer : MonoBehaviour
{
    public int playerId;
}
