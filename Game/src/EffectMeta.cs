using System;

/// <summary>The data of one effect, read from the effects table.</summary>
[Serializable]
public class EffectMeta : TooltipMeta
{
	public EffectUtility.EffectEnum effectType;
	/// <summary>A buff; else the effect is a debuff.</summary>
	public bool buff;
	/// <summary>Resources path of the particle played where the effect lands.</summary>
	public string adjustmentParticlePath;
}
