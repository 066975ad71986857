using System;

/// <summary>Who hit whom: the key of a unit's damage history. Equal when both ids are.</summary>
[Serializable]
public class DamageBreakdownKey : IEquatable<DamageBreakdownKey>
{
	public int attackerId;
	public int defenderId;

	public DamageBreakdownKey()
	{
	}

	public DamageBreakdownKey(int attackerId, int defenderId)
	{
		this.attackerId = attackerId;
		this.defenderId = defenderId;
	}

	public bool Equals(DamageBreakdownKey other)
	{
		return !ReferenceEquals(other, null) && attackerId == other.attackerId && defenderId == other.defenderId;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as DamageBreakdownKey);
	}

	public override int GetHashCode()
	{
		return attackerId * 397 ^ defenderId;
	}
}
