using System.Collections.Generic;

public static class JobUtility
{
    /// <summary>
    /// The jobs (classes) a unit can have. None is an empty slot and Random is resolved to a
    /// playable job when the battle is built.
    /// </summary>
    public enum JobEnum
    {
        None = 0,
        Random = 1,
        Brawler = 2,
        Spatulamancer = 3,
    }

    public enum ArchetypeEnum
    {
        None = 0,
    }

    /// <summary>A playable job of the table, evenly; never None or Random. Throws when the table has
    /// no playable job.</summary>
    public static JobEnum GetRandomJob(JobsMeta jobsMeta)
    {
        List<JobEnum> jobs = jobsMeta.GetPlayableJobs();
        if (jobs.Count == 0)
        {
            throw new System.InvalidOperationException("no playable job to pick from");
        }
        return jobs[Utility.random.Next(jobs.Count)];
    }
}
