using System.Collections.Generic;

/// <summary>
/// A dictionary of saved state. XML does not carry dictionaries: the owner keeps the field
/// [XmlIgnore] and serializes Entries() through an array property that calls SetEntries on load.
/// </summary>
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
	public SerializableDictionary()
	{
	}

	public SerializableEntry<TKey, TValue>[] Entries()
	{
		var entries = new SerializableEntry<TKey, TValue>[Count];
		int i = 0;
		foreach (KeyValuePair<TKey, TValue> pair in this)
		{
			entries[i++] = new SerializableEntry<TKey, TValue>(pair.Key, pair.Value);
		}
		return entries;
	}

	/// <summary>Replaces the contents with the entries (null: empty).</summary>
	public void SetEntries(SerializableEntry<TKey, TValue>[] entries)
	{
		Clear();
		if (entries == null)
		{
			return;
		}
		foreach (SerializableEntry<TKey, TValue> entry in entries)
		{
			this[entry.key] = entry.value;
		}
	}
}
