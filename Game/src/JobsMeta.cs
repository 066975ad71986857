using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The job table: one UnitMeta per job. The dictionary is rebuilt from the serialized list on load.
/// `instance` is the table of the base content.
/// </summary>
[Serializable]
public class JobsMeta : TyrantSerializable
{
    public static JobsMeta instance = new JobsMeta();

    [XmlArray("jobs"), XmlArrayItem("job")]
    public List<UnitMeta> jobs = new List<UnitMeta>();

    [XmlIgnore]
    public Dictionary<JobUtility.JobEnum, UnitMeta> jobMap = new Dictionary<JobUtility.JobEnum, UnitMeta>();

    public override void PostLoadInit()
    {
        base.PostLoadInit();
        jobMap = new Dictionary<JobUtility.JobEnum, UnitMeta>();
        foreach (UnitMeta unitMeta in jobs)
        {
            jobMap[unitMeta.job] = unitMeta;
        }
    }

    /// <summary>The jobs a player may pick, in enum order: every job of the table but None and
    /// Random.</summary>
    public List<JobUtility.JobEnum> GetPlayableJobs()
    {
        var playable = new List<JobUtility.JobEnum>();
        foreach (JobUtility.JobEnum job in jobMap.Keys)
        {
            if (job != JobUtility.JobEnum.None && job != JobUtility.JobEnum.Random)
            {
                playable.Add(job);
            }
        }
        playable.Sort();
        return playable;
    }
}
