using System;
using System.Collections.Generic;

/// <summary>
/// The data of one job, read from the jobs settings. The look paths are Resources paths that
/// MetaVisuals loads.
/// </summary>
[Serializable]
public class UnitMeta
{
    public JobUtility.JobEnum job;
    public string name;
    public JobUtility.ArchetypeEnum archetype;
    public float maxHealth;
    public string maleModelPath;
    public string femaleModelPath;
    public string maleSpritesPath;
    public string femaleSpritesPath;
    /// <summary>Vision: a circle of this radius around the tile this many tiles ahead of the unit.</summary>
    public int visionCircleRadius = 4;
    public int visionCircleOffset = 1;
    /// <summary>The abilities in slot order, one to four.</summary>
    public List<AbilityUtility.AbilityEnum> abilities = new List<AbilityUtility.AbilityEnum>();
    public AbilityUtility.AbilityEnum ultimate = AbilityUtility.AbilityEnum.zeeNoUlt;
    public List<AbilityUtility.PassiveEnum> passives = new List<AbilityUtility.PassiveEnum>();
}
