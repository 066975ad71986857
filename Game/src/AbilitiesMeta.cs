using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The abilities table: one AbilityMeta per ability. The dictionary is rebuilt from the serialized
/// list on load. `instance` is the table of the base content.
/// </summary>
[Serializable]
public class AbilitiesMeta : TyrantSerializable
{
	public static AbilitiesMeta instance = new AbilitiesMeta();

	[XmlArray("abilities"), XmlArrayItem("ability")]
	public List<AbilityMeta> abilities = new List<AbilityMeta>();

	[XmlIgnore]
	public Dictionary<AbilityUtility.AbilityEnum, AbilityMeta> abilityMap = new Dictionary<AbilityUtility.AbilityEnum, AbilityMeta>();

	public override void PostLoadInit()
	{
		base.PostLoadInit();
		abilityMap = new Dictionary<AbilityUtility.AbilityEnum, AbilityMeta>();
		foreach (AbilityMeta abilityMeta in abilities)
		{
			abilityMap[abilityMeta.id] = abilityMeta;
		}
	}
}
