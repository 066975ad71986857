using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The players' part of a team flag in the lobby: which team it shows, named in its label.
/// </summary>
public class LobbyPlayerContainer : MonoBehaviour
{
    public TeamUtility.TeamType team;
    public Text label;

    /// <summary>The team is set once the flag is made.</summary>
    void Start()
    {
        if (label != null)
        {
            label.text = team + " team";
        }
    }
}
