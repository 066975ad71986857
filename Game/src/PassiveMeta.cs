using System;

/// <summary>The data of one passive, read from the passives table.</summary>
[Serializable]
public class PassiveMeta : TooltipMeta
{
	public AbilityUtility.PassiveEnum id;
}
