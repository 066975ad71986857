using System;
using System.Xml.Serialization;

/// <summary>
/// A map object an ability made (a wall, a cloud, a projectile...). Its owner is not carried by
/// XML: BattleSerializable.PostLoadInit finds it again from the owners' mapObjects.
/// </summary>
[Serializable]
public class AbilityObjectSerializable : EntitySerializable
{
	[XmlIgnore]
	public BattleUnitSerializable parent;
	public AbilityUtility.AbilityEnum abilityType;
	/// <summary>Turns the object has left.</summary>
	public int timer;

	/// <summary>True for an object that only its owner's team may see: a scripted one whose script says so.</summary>
	public virtual bool SecretFromOtherTeams()
	{
		return false;
	}
}
