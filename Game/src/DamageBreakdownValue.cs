using System;

/// <summary>The damage summed under one DamageBreakdownKey.</summary>
[Serializable]
public class DamageBreakdownValue
{
	public float damage;
}
