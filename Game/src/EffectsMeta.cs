using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The effects table: one EffectMeta per effect. The dictionary is rebuilt from the serialized
/// list on load. `instance` is the table of the base content.
/// </summary>
[Serializable]
public class EffectsMeta : TyrantSerializable
{
	public static EffectsMeta instance = new EffectsMeta();

	[XmlArray("effects"), XmlArrayItem("effect")]
	public List<EffectMeta> effects = new List<EffectMeta>();

	[XmlIgnore]
	public Dictionary<EffectUtility.EffectEnum, EffectMeta> effectMap = new Dictionary<EffectUtility.EffectEnum, EffectMeta>();

	public override void PostLoadInit()
	{
		base.PostLoadInit();
		effectMap = new Dictionary<EffectUtility.EffectEnum, EffectMeta>();
		foreach (EffectMeta effectMeta in effects)
		{
			effectMap[effectMeta.effectType] = effectMeta;
		}
	}
}
