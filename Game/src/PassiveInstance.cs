using System;

/// <summary>A passive a unit has.</summary>
[Serializable]
public class PassiveInstance : TyrantSerializable
{
	public AbilityUtility.PassiveEnum id;
}
