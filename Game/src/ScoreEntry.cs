using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>One unit's line of the scoreboard.</summary>
[Serializable]
public class ScoreEntry
{
	public float timeDamageTaken;
	/// <summary>Entity ids of the units this unit killed.</summary>
	public List<int> kills = new List<int>();
	/// <summary>The hits this unit dealt.</summary>
	[XmlIgnore]
	public SerializableDictionary<DamageBreakdownKey, DamageBreakdownValue> damageHistory = new SerializableDictionary<DamageBreakdownKey, DamageBreakdownValue>();
	/// <summary>The hits this unit took; the scoreboard rebuilds it from the others' damageHistory.</summary>
	[XmlIgnore]
	public SerializableDictionary<DamageBreakdownKey, DamageBreakdownValue> damageTakenHistory = new SerializableDictionary<DamageBreakdownKey, DamageBreakdownValue>();

	[XmlArray("damageHistory")]
	public SerializableEntry<DamageBreakdownKey, DamageBreakdownValue>[] damageHistoryEntries
	{
		get { return damageHistory.Entries(); }
		set { damageHistory.SetEntries(value); }
	}

	[XmlArray("damageTakenHistory")]
	public SerializableEntry<DamageBreakdownKey, DamageBreakdownValue>[] damageTakenHistoryEntries
	{
		get { return damageTakenHistory.Entries(); }
		set { damageTakenHistory.SetEntries(value); }
	}
}
