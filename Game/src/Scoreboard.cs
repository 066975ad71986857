using System;
using System.Xml.Serialization;

/// <summary>The battle's score: one entry per unit, by entity id (an entry may still be null).</summary>
[Serializable]
public class Scoreboard
{
	[XmlIgnore]
	public SerializableDictionary<int, ScoreEntry> unitData = new SerializableDictionary<int, ScoreEntry>();

	[XmlArray("unitData")]
	public SerializableEntry<int, ScoreEntry>[] unitDataEntries
	{
		get { return unitData.Entries(); }
		set { unitData.SetEntries(value); }
	}
}
