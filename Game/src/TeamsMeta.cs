using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The team table: one TeamMeta per team type. The dictionary and the flag sprites are rebuilt from
/// the serialized list on load. `instance` is the table of the base content.
/// </summary>
[Serializable]
public class TeamsMeta : TyrantSerializable
{
    public static TeamsMeta instance = new TeamsMeta();

    [XmlArray("teams"), XmlArrayItem("team")]
    public List<TeamMeta> teams = new List<TeamMeta>();

    [XmlIgnore]
    public Dictionary<TeamUtility.TeamType, TeamMeta> teamMap = new Dictionary<TeamUtility.TeamType, TeamMeta>();

    public override void PostLoadInit()
    {
        base.PostLoadInit();
        teamMap = new Dictionary<TeamUtility.TeamType, TeamMeta>();
        foreach (TeamMeta teamMeta in teams)
        {
            if (!string.IsNullOrEmpty(teamMeta.flagSpritePath))
            {
                teamMeta.flagSprite = Resources.Load(teamMeta.flagSpritePath) as Sprite;
            }
            teamMap[teamMeta.teamType] = teamMeta;
        }
    }
}
