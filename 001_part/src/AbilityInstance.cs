using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// One of a unit's abilities in a battle: its meta, cooldown, ranges, channel and the flags of the
/// current cast. The owner (parent) is not carried by XML: BattleUnitSerializable.setAbilitiesParent
/// sets it again.
/// </summary>
[Serializable]
public class AbilityInstance : TyrantSerializable
{
	public AbilityUtility.AbilityEnum id;
	/// <summary>The slot, 1 to 4 for the abilities and 5 for the ultimate.</summary>
	public int abilityPos;
	public int remainingCooldown;
	public int minRange;
	public int maxRange;
	/// <summary>Tiles a movement ability covers per turn; 0 for other abilities.</summary>
	public int tilesPerTurn;
	public AnimationType animationType;
	/// <summary>Set by a cast whose animation is still to be played.</summary>
	public bool animateMe;
	public bool releasingChannelThisCast;
	public bool fizzlingChannelThisCast;
	public bool continuingChannelThisCast;
	public bool recastingThisCast;
	/// <summary>The turn the running channel began (with channelMove).</summary>
	public int channelTurn;
	/// <summary>The move being channelled; null when not channelling.</summary>
	public Move channelMove;

	[XmlIgnore]
	public BattleUnitSerializable parent;

	AbilityMeta meta;

	/// <summary>The ability's meta, from the abilities table by id unless set.</summary>
	[XmlIgnore]
	public AbilityMeta am
	{
		get
		{
			if (meta == null && AbilitiesMeta.instance != null)
			{
				AbilitiesMeta.instance.abilityMap.TryGetValue(id, out meta);
			}
			return meta;
		}
		set { meta = value; }
	}

	/// <summary>The running channel: the turn it began and the move channelled; null when not channelling.</summary>
	[XmlIgnore]
	public Tuple<int, Move> channel
	{
		get { return channelMove == null ? null : Tuple.Create(channelTurn, channelMove); }
		set
		{
			channelTurn = value == null ? 0 : value.Item1;
			channelMove = value == null ? null : value.Item2;
		}
	}

	/// <summary>A unit's ability of the abilities table: its ranges from the ability's meta.</summary>
	public static AbilityInstance Create(AbilityUtility.AbilityEnum id)
	{
		var ability = new AbilityInstance();
		ability.id = id;
		if (ability.am != null)
		{
			ability.maxRange = ability.am.maxCastRange;
		}
		return ability;
	}

	/// <summary>
	/// The hook through which the simulation carries out a premove with this ability: the owner
	/// (parent) makes move (its action is this ability's slot, END_CHANNEL to let go of the channel,
	/// or, when the owner has no premove and channels this ability, the channelled move). It changes
	/// sim.battleData through BattleRules and returns the mini events that show it, in order (empty
	/// for none). The simulation has already counted the owner's cooldowns down for the turn; the
	/// ability sets its own cooldown, channel and cast flags, and may add sim.AddNotice texts.
	/// </summary>
	public virtual List<MiniEvent> Execute(BattleSimulation sim, Move move)
	{
		throw new NotImplementedException("issue 6: the effect of the ability " + id);
	}

	/// <summary>True when the channel may be cast again this turn.</summary>
	public bool CanRecast()
	{
		throw new NotImplementedException("issue 6: whether a channelled ability can be recast");
	}

	/// <summary>
	/// What would happen if the owner made this move with this ability: the state after it and its
	/// mini events, computed on a copy (bs is left as it is). With visibleTiles, what the player
	/// cannot see is left out; null means no filter.
	/// </summary>
	public Tuple<BattleSerializable, List<MiniEvent>> WhatWillHappen(Move move, BattleSerializable bs, ICollection<HexCoordinates> visibleTiles)
	{
		throw new NotImplementedException("issue 6: the look-ahead of an ability");
	}
}
