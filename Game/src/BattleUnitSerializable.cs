using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A unit in a battle. Its unit id is its entity id. premove is the order it will carry out;
/// on a networked client confirmedPremove is what the server last confirmed and clientPremove what
/// is shown (a request still open, else the confirmed one).
/// </summary>
[Serializable]
public class BattleUnitSerializable : EntitySerializable
{
	/// <summary>
	/// A unit's orders. The couriers, the player controller and the bots spell them differently;
	/// each spelling is an alias of one value. The ability slots are 1 to 5.
	/// </summary>
	public enum UnitAction
	{
		NONE = 0,
		wait = NONE,
		Wait = NONE,
		abilityOne = 1,
		ONE = abilityOne,
		AbilityOne = abilityOne,
		abilityTwo = 2,
		TWO = abilityTwo,
		AbilityTwo = abilityTwo,
		abilityThree = 3,
		THREE = abilityThree,
		AbilityThree = abilityThree,
		abilityFour = 4,
		FOUR = abilityFour,
		AbilityFour = abilityFour,
		ultimate = 5,
		ULTIMATE = ultimate,
		Ultimate = ultimate,
		/// <summary>A ghost's step.</summary>
		move = 6,
		/// <summary>Skip the turn, turning to a facing.</summary>
		skip = 7,
		Skip = skip,
		FACE = skip,
		/// <summary>Let go of the channelled ability.</summary>
		END_CHANNEL = 8,
		FORFEIT = END_CHANNEL,
		ReleaseChannel = END_CHANNEL,
	}

	[XmlIgnore]
	public int unitId
	{
		get { return entityId; }
		set { entityId = value; }
	}

	public JobUtility.JobEnum job;
	public GenderUtility.GenderEnum gender;
	public float health;
	/// <summary>The job's maximum health, set when the battle is built.</summary>
	public float maxHealth;
	public bool isStunned;
	public int visionCircleOffset;
	public int visionCircleRadius;
	/// <summary>Set by the server's simulation to the turn the unit died on, until that is broadcast.</summary>
	public int serverDeathTurn;
	/// <summary>Where the body lies once dead; null while alive.</summary>
	public HexCoordinates bodyTile;

	public Move premove;
	public Move confirmedPremove;
	public Move clientPremove;
	/// <summary>The last order the unit carried out.</summary>
	public Move lastAction;

	public AbilityInstance abilityOne;
	public AbilityInstance abilityTwo;
	public AbilityInstance abilityThree;
	public AbilityInstance abilityFour;
	public AbilityInstance ultimate;
	public List<PassiveInstance> passives = new List<PassiveInstance>();
	/// <summary>Entity ids of the map objects the unit owns.</summary>
	public List<int> mapObjects = new List<int>();

	[XmlIgnore]
	public SerializableDictionary<EffectUtility.EffectEnum, List<Effect>> buffs = new SerializableDictionary<EffectUtility.EffectEnum, List<Effect>>();
	[XmlIgnore]
	public SerializableDictionary<EffectUtility.EffectEnum, List<Effect>> debuffs = new SerializableDictionary<EffectUtility.EffectEnum, List<Effect>>();

	[XmlArray("buffs")]
	public SerializableEntry<EffectUtility.EffectEnum, List<Effect>>[] buffEntries
	{
		get { return buffs.Entries(); }
		set { buffs.SetEntries(value); }
	}

	[XmlArray("debuffs")]
	public SerializableEntry<EffectUtility.EffectEnum, List<Effect>>[] debuffEntries
	{
		get { return debuffs.Entries(); }
		set { debuffs.SetEntries(value); }
	}

	public override void PostLoadInit()
	{
		base.PostLoadInit();
		setAbilitiesParent();
	}

	/// <summary>The abilities in slot order (the ultimate last); index abilityPos - 1.</summary>
	public IList<AbilityInstance> Abilities()
	{
		return new List<AbilityInstance> { abilityOne, abilityTwo, abilityThree, abilityFour, ultimate };
	}

	/// <summary>Points each ability at this unit and numbers its slot.</summary>
	public void setAbilitiesParent()
	{
		IList<AbilityInstance> abilities = Abilities();
		for (int i = 0; i < abilities.Count; i++)
		{
			if (abilities[i] != null)
			{
				abilities[i].parent = this;
				abilities[i].abilityPos = i + 1;
			}
		}
	}

	/// <summary>The ability in the action's slot; null for an action that is no ability.</summary>
	public AbilityInstance GetAbilityForAction(UnitAction action)
	{
		switch (action)
		{
			case UnitAction.abilityOne: return abilityOne;
			case UnitAction.abilityTwo: return abilityTwo;
			case UnitAction.abilityThree: return abilityThree;
			case UnitAction.abilityFour: return abilityFour;
			case UnitAction.ultimate: return ultimate;
		}
		return null;
	}

	/// <summary>The slot and ability being channelled, or null.</summary>
	public Tuple<UnitAction, AbilityInstance> currentlyChanneledAbility()
	{
		UnitAction[] slots = { UnitAction.abilityOne, UnitAction.abilityTwo, UnitAction.abilityThree, UnitAction.abilityFour, UnitAction.ultimate };
		foreach (UnitAction slot in slots)
		{
			AbilityInstance ability = GetAbilityForAction(slot);
			if (ability != null && ability.channel != null)
			{
				return Tuple.Create(slot, ability);
			}
		}
		return null;
	}

	/// <summary>The ability whose cast is still to be animated, or null.</summary>
	public AbilityInstance AbilityToAnimate()
	{
		foreach (AbilityInstance ability in Abilities())
		{
			if (ability != null && ability.animateMe)
			{
				return ability;
			}
		}
		return null;
	}

	/// <summary>Where the unit's body lies: where it died, or its tile while it has no body there.</summary>
	public HexCoordinates BodyTile()
	{
		return bodyTile != null ? new HexCoordinates(bodyTile.X, bodyTile.Z) : new HexCoordinates(gridX, gridZ);
	}
}
