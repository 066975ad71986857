using System;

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
}
