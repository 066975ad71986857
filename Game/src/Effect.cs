using System;
using System.Text;

/// <summary>
/// A buff or debuff on a unit. Effects sort by type, then by id (the badges' order).
/// </summary>
[Serializable]
public class Effect : TyrantSerializable, IComparable<Effect>
{
	public EffectUtility.EffectEnum effectType;
	/// <summary>Unique among the battle's effects.</summary>
	public int effectId;
	/// <summary>Turns left; 0 for an effect without an end.</summary>
	public int turnsRemaining;
	public float strength;

	/// <summary>The instance's own tooltip lines (what the effect's meta text does not say).</summary>
	public string GenerateBlueTooltipText()
	{
		StringBuilder text = new StringBuilder();
		if (strength != 0f)
		{
			text.Append("Strength: ").Append(strength.ToString("0.##"));
		}
		if (turnsRemaining > 0)
		{
			if (text.Length > 0)
			{
				text.Append('\n');
			}
			text.Append("Turns left: ").Append(turnsRemaining);
		}
		return text.ToString();
	}

	public int CompareTo(Effect other)
	{
		if (ReferenceEquals(other, null))
		{
			return 1;
		}
		int byType = effectType.CompareTo(other.effectType);
		return byType != 0 ? byType : effectId.CompareTo(other.effectId);
	}
}
