using UnityEngine;

/// <summary>
/// The players' part of a team flag in the lobby: which team it shows.
/// </summary>
public class LobbyPlayerContainer : MonoBehaviour
{
    public TeamUtility.TeamType team;
}
