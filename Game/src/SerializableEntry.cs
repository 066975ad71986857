using System;

/// <summary>
/// One key and value of a dictionary in the form XML carries (dictionaries themselves do not
/// serialize): the owner serializes an array of these and rebuilds its dictionary from it.
/// </summary>
[Serializable]
public class SerializableEntry<TKey, TValue>
{
	public TKey key;
	public TValue value;

	public SerializableEntry()
	{
	}

	public SerializableEntry(TKey key, TValue value)
	{
		this.key = key;
		this.value = value;
	}
}
