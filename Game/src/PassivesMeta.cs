using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The passives table: one PassiveMeta per passive. The dictionary is rebuilt from the serialized
/// list on load. `instance` is the table of the base content.
/// </summary>
[Serializable]
public class PassivesMeta : TyrantSerializable
{
	public static PassivesMeta instance = new PassivesMeta();

	[XmlArray("passives"), XmlArrayItem("passive")]
	public List<PassiveMeta> passives = new List<PassiveMeta>();

	[XmlIgnore]
	public Dictionary<AbilityUtility.PassiveEnum, PassiveMeta> passiveMap = new Dictionary<AbilityUtility.PassiveEnum, PassiveMeta>();

	public override void PostLoadInit()
	{
		base.PostLoadInit();
		passiveMap = new Dictionary<AbilityUtility.PassiveEnum, PassiveMeta>();
		foreach (PassiveMeta passiveMeta in passives)
		{
			passiveMap[passiveMeta.id] = passiveMeta;
		}
	}
}
