using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The look of one team, read from the teams settings: its colour and its flag.
/// </summary>
[Serializable]
public class TeamMeta
{
    public TeamUtility.TeamType teamType;
    public Color color;
    /// <summary>Resources path of the flag sprite.</summary>
    public string flagSpritePath;
    [XmlIgnore]
    public Sprite flagSprite;
}
