using System.Collections.Generic;
using UnityEngine;

/// <summary>A damage cell of a scoreboard row: the row's unit and score entry.</summary>
public class HoverScoreDamage : MonoBehaviour
{
    public KeyValuePair<int, ScoreEntry> scoreEntryPair;
}
