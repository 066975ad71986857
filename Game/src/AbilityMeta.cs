using System;
using System.Reflection;

/// <summary>
/// The data of one ability, read from the abilities table: targeting, ranges and the Resources
/// paths of its art.
/// </summary>
[Serializable]
public class AbilityMeta : TooltipMeta
{
	/// <summary>How the caster picks the facing of a cast.</summary>
	public enum abilityFacingType
	{
		/// <summary>No facing to pick.</summary>
		NONE = 0,
		/// <summary>Any side of the target tile.</summary>
		FREE_SIDE,
		/// <summary>Away from the caster.</summary>
		FIXED_OUTWARD,
		/// <summary>Any side, the caster's own tile included.</summary>
		floating,
	}

	public AbilityUtility.AbilityEnum id;
	public abilityFacingType faceType;
	public int maxCastRange;
	public bool maxRangeAdjustable;
	/// <summary>Cast along the six lines from the caster only.</summary>
	public bool hardLineDirection;
	/// <summary>Targets a tile rather than a path of tiles.</summary>
	public bool targetsTile;
	/// <summary>The caster's animation for a cast.</summary>
	public AnimationType animationType;
	/// <summary>The module of the Lua script that carries the ability out; empty for an ability of the game's code.</summary>
	public string script;
	public string modelPath;
	public string particlePath;
	public string particleDissipatePath;
	public string cloudParticlePath;

	/// <summary>The public field or property of that name, or null.</summary>
	public object Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
		FieldInfo field = GetType().GetField(key, flags);
		if (field != null)
		{
			return field.GetValue(this);
		}
		PropertyInfo property = GetType().GetProperty(key, flags);
		return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(this, null) : null;
	}
}
