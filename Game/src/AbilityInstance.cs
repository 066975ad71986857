using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// One of a unit's abilities in a battle: its meta, cooldown, ranges, channel and the flags of the
/// current cast. The owner (parent) is not carried by XML: BattleUnitSerializable.setAbilitiesParent
/// sets it again.
///
/// The numbers of an ability are its meta's tooltip properties, so the tooltip says what the rules
/// do: Damage, Cooldown (turns it can't be used after a cast), Channel (turns a channel runs), Speed
/// (tiles per turn), Arc and Radius (an area), Knockback (tiles), Effect and Duration (an effect
/// put on whoever is hit, for that many of its turns).
///
/// A channelled ability (Channel above 0) is cast, then goes on by itself at each of its owner's
/// turns without an order, and releases after Channel turns or when the owner lets go
/// (END_CHANNEL); a release that can't take effect fizzles, and casting another ability fizzles it.
/// Its cooldown starts when the channel ends.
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
	/// <summary>Tiles an ability reaches further each turn (the meta's Speed: Prism Ray's ray); 0 for other abilities.</summary>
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
	/// <summary>The turns of the running channel so far, the cast included.</summary>
	public int channelCount;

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

	/// <summary>
	/// A unit's ability of the abilities table: a scripted one when its meta names a script, else
	/// the class of its rule; its ranges, speed and animation from the meta (a floating ability may
	/// be cast on the caster's own tile).
	/// </summary>
	public static AbilityInstance Create(AbilityUtility.AbilityEnum id)
	{
		AbilityMeta meta = null;
		if (AbilitiesMeta.instance != null)
		{
			AbilitiesMeta.instance.abilityMap.TryGetValue(id, out meta);
		}
		AbilityInstance ability;
		if (meta != null && !string.IsNullOrEmpty(meta.script))
		{
			ability = new LuaAbility();
		}
		else if (id == AbilityUtility.AbilityEnum.Slam || id == AbilityUtility.AbilityEnum.CinderHandFire || id == AbilityUtility.AbilityEnum.CinderHandPinch)
		{
			ability = new StrikeAbility();
		}
		else if (id == AbilityUtility.AbilityEnum.HeavyShot)
		{
			ability = new HeavyShotAbility();
		}
		else if (id == AbilityUtility.AbilityEnum.BlinkStrike)
		{
			ability = new BlinkStrikeAbility();
		}
		else if (id == AbilityUtility.AbilityEnum.PrismRay)
		{
			ability = new PrismRayAbility();
		}
		else if (id == AbilityUtility.AbilityEnum.EtherWarp)
		{
			ability = new EtherWarpAbility();
		}
		else
		{
			ability = id == AbilityUtility.AbilityEnum.zeeNoUlt ? new UltimateInstance() : new AbilityInstance();
		}
		ability.id = id;
		if (ability.am != null)
		{
			ability.maxRange = ability.am.maxCastRange;
			bool ownTile = ability.am.faceType == AbilityMeta.abilityFacingType.floating || ability.am.faceType == AbilityMeta.abilityFacingType.NONE;
			ability.minRange = ownTile ? 0 : 1;
			ability.tilesPerTurn = (int)ability.Number("Speed");
			ability.animationType = ability.am.animationType;
		}
		return ability;
	}

	/// <summary>The meta's tooltip property as a number; 0 when it has none.</summary>
	public float Number(string property)
	{
		string text;
		float value;
		return am != null && am.tooltipProperties.TryGetValue(property, out text)
			&& float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
	}

	/// <summary>The meta's tooltip property as text; null when it has none.</summary>
	public string Text(string property)
	{
		string text;
		return am != null && am.tooltipProperties.TryGetValue(property, out text) ? text : null;
	}

	/// <summary>The turns a channel runs, the cast included; 0 for an ability cast at once.</summary>
	public int ChannelTurns
	{
		get { return (int)Number("Channel"); }
	}

	/// <summary>
	/// The hook through which the simulation carries out a premove with this ability: the owner
	/// (parent) makes move (its action is this ability's slot, END_CHANNEL to let go of the channel,
	/// or, when the owner has no premove and channels this ability, the channelled move). It changes
	/// sim.battleData through BattleRules and returns the mini events that show it, in order (empty
	/// for none). The simulation has already counted the owner's cooldowns down for the turn; the
	/// ability sets its own cooldown, channel and cast flags, and may add sim.AddNotice texts.
	/// A cast out of range, or that its rule refuses, does nothing.
	/// </summary>
	public virtual List<MiniEvent> Execute(BattleSimulation sim, Move move)
	{
		var events = new List<MiniEvent>();
		releasingChannelThisCast = fizzlingChannelThisCast = continuingChannelThisCast = recastingThisCast = false;
		if (move == null || parent == null)
		{
			return events;
		}
		if (move.action == BattleUnitSerializable.UnitAction.END_CHANNEL)
		{
			if (channelMove != null)
			{
				EndChannel(sim, Release(sim, events), events);
			}
		}
		else if (channelMove != null && ReferenceEquals(move, channelMove))
		{
			channelCount++;
			if (channelCount > ChannelTurns)
			{
				EndChannel(sim, Release(sim, events), events);
			}
			else
			{
				continuingChannelThisCast = true;
				Continue(sim, events);
			}
		}
		else if (channelMove != null)
		{
			if (CanRecast() && move.moveDirection != null && Reaches(sim, move))
			{
				recastingThisCast = true;
				channelMove = Move.CopyOf(move);
				Recast(sim, events);
			}
		}
		else if (move.moveDirection != null && Reaches(sim, move) && Cast(sim, move, events))
		{
			foreach (AbilityInstance other in parent.Abilities())
			{
				if (other != null && other != this && other.channelMove != null)
				{
					other.Fizzle(sim, events);
				}
			}
			if (ChannelTurns > 0)
			{
				channel = Tuple.Create(sim.battleData.turnCounter, Move.CopyOf(move));
				channelCount = 1;
			}
			else
			{
				StartCooldown();
			}
		}
		return events;
	}

	/// <summary>A fresh cast of move (in range): false when the rule refuses it (nothing happens then).</summary>
	protected virtual bool Cast(BattleSimulation sim, Move move, List<MiniEvent> events)
	{
		return false;
	}

	/// <summary>A turn of the channel going on.</summary>
	protected virtual void Continue(BattleSimulation sim, List<MiniEvent> events)
	{
		Animate(First(events));
	}

	/// <summary>The channel cast again with the new channelMove (only when CanRecast).</summary>
	protected virtual void Recast(BattleSimulation sim, List<MiniEvent> events)
	{
		Animate(First(events));
	}

	/// <summary>The channel is let go: true when it takes effect, false when it fizzles.</summary>
	protected virtual bool Release(BattleSimulation sim, List<MiniEvent> events)
	{
		Animate(First(events));
		return true;
	}

	/// <summary>The channel breaks off without taking effect (its owner cast another ability).</summary>
	protected virtual void Fizzle(BattleSimulation sim, List<MiniEvent> events)
	{
		releasingChannelThisCast = continuingChannelThisCast = recastingThisCast = false;
		EndChannel(sim, false, events);
	}

	void EndChannel(BattleSimulation sim, bool released, List<MiniEvent> events)
	{
		releasingChannelThisCast = released;
		fizzlingChannelThisCast = !released;
		if (!released)
		{
			sim.AddNotice(parent.unitId, (am != null ? am.displayName : id.ToString()) + " fizzles");
		}
		channel = null;
		channelCount = 0;
		StartCooldown();
	}

	/// <summary>The cooldown after a cast (or a channel's end): Cooldown turns the ability can't be used.</summary>
	protected void StartCooldown()
	{
		int turns = (int)Number("Cooldown");
		remainingCooldown = turns > 0 ? turns + 1 : 0;
	}

	/// <summary>True when the ability may be aimed again while it channels (a recast).</summary>
	protected virtual bool Recastable
	{
		get { return false; }
	}

	/// <summary>True when the channel may be cast again this turn.</summary>
	public bool CanRecast()
	{
		return channelMove != null && Recastable;
	}

	/// <summary>
	/// The target is on the map, from minRange to maxRange tiles away, and on one of the six lines
	/// from the caster when the meta asks for a hard line.
	/// </summary>
	protected bool Reaches(BattleSimulation sim, Move move)
	{
		HexCoordinates target = Target(move);
		int distance = HexCoordinates.DistanceBetweenTwoCoordinates(Origin, target);
		return distance >= minRange && distance <= maxRange && OnMap(sim, target)
			&& (am == null || !am.hardLineDirection || OnLine(Origin, target));
	}

	/// <summary>The caster's tile.</summary>
	protected internal HexCoordinates Origin
	{
		get { return BattleRules.Tile(parent); }
	}

	/// <summary>The tile the move points at.</summary>
	public HexCoordinates Target(Move move)
	{
		return move.moveDirection.newHexCoordinates(Origin);
	}

	/// <summary>The caster's facing at the end of the move, by the meta's facing type.</summary>
	protected DirectionUtility.sideHexagonDirections EndFacing(Move move)
	{
		AbilityMeta.abilityFacingType type = am != null ? am.faceType : AbilityMeta.abilityFacingType.NONE;
		if (type == AbilityMeta.abilityFacingType.FIXED_OUTWARD)
		{
			return Outward(Origin, Target(move));
		}
		return type == AbilityMeta.abilityFacingType.NONE ? parent.hexDirection : move.moveDirection.endTileFacing;
	}

	/// <summary>The side of from that faces to (the caster's facing when they are one tile).</summary>
	protected DirectionUtility.sideHexagonDirections Outward(HexCoordinates from, HexCoordinates to)
	{
		return from.Equals(to) ? parent.hexDirection : DirectionUtility.GetDirectionBetweenTwoVectors(
			HexCoordinates.ToWorldPosition(new HexCoordinates(from.X, from.Z)), HexCoordinates.ToWorldPosition(new HexCoordinates(to.X, to.Z)));
	}

	public static DirectionUtility.sideHexagonDirections Opposite(DirectionUtility.sideHexagonDirections facing)
	{
		return (DirectionUtility.sideHexagonDirections)(((int)facing + 180) % 360);
	}

	/// <summary>True when to lies on one of the six straight lines from from.</summary>
	public static bool OnLine(HexCoordinates from, HexCoordinates to)
	{
		int dx = to.X - from.X, dz = to.Z - from.Z;
		return dx == 0 || dz == 0 || dx == -dz;
	}

	/// <summary>The tiles from the caster along the facing, up to length tiles or the map's edge.</summary>
	protected List<HexCoordinates> Line(BattleSimulation sim, DirectionUtility.sideHexagonDirections facing, int length)
	{
		var tiles = new List<HexCoordinates>();
		HexCoordinates tile = Origin;
		for (int i = 0; i < length; i++)
		{
			tile = HexCoordinates.GetNeighborCoords(tile, facing);
			if (!OnMap(sim, tile))
			{
				break;
			}
			tiles.Add(tile);
		}
		return tiles;
	}

	/// <summary>True for a tile of the simulation's map (every tile when it has none, as in a preview without a grid).</summary>
	public static bool OnMap(BattleSimulation sim, HexCoordinates tile)
	{
		return OnMap(sim.map, tile);
	}

	public static bool OnMap(BattleMap map, HexCoordinates tile)
	{
		return tile != null && (map == null || map.tiles.Count == 0 || map.tiles.ContainsKey(tile));
	}

	/// <summary>A tile of the map no living unit stands on.</summary>
	public static bool Free(BattleSerializable bs, BattleMap map, HexCoordinates tile)
	{
		return OnMap(map, tile) && !bs.playerPositions.ContainsKey(tile);
	}

	/// <summary>The living units on the tile.</summary>
	public static List<BattleUnitSerializable> UnitsOn(BattleSerializable bs, HexCoordinates tile)
	{
		var units = new List<BattleUnitSerializable>();
		List<int> ids;
		if (bs.playerPositions.TryGetValue(tile, out ids))
		{
			foreach (int unitId in ids)
			{
				BattleUnitSerializable unit;
				if (bs.battleUnits.TryGetValue(unitId, out unit) && unit.health > 0f)
				{
					units.Add(unit);
				}
			}
		}
		return units;
	}

	/// <summary>The turn's first mini event, made when there is none yet.</summary>
	protected internal static MiniEvent First(List<MiniEvent> events)
	{
		if (events.Count == 0)
		{
			events.Add(new MiniEvent());
		}
		return events[0];
	}

	/// <summary>A new mini event after the others.</summary>
	protected internal static MiniEvent Next(List<MiniEvent> events)
	{
		var miniEvent = new MiniEvent();
		events.Add(miniEvent);
		return miniEvent;
	}

	/// <summary>
	/// The entity's tier-one adjustment of type T in the mini event, made when it has none or one of
	/// another type (whose moves, facing and new objects it takes over).
	/// </summary>
	protected internal static T Adjust<T>(MiniEvent miniEvent, EntitySerializable entity) where T : TierOneAdjustment, new()
	{
		TierOneAdjustment existing;
		miniEvent.tierOneAdjustments.TryGetValue(entity.entityId, out existing);
		if (existing is T)
		{
			return (T)existing;
		}
		var adjustment = new T();
		adjustment.parent = entity;
		adjustment.tileAdjustment.moveType = MoveType.INSTANT;
		if (existing != null)
		{
			adjustment.tileAdjustment = existing.tileAdjustment;
			adjustment.tileFacing = existing.tileFacing;
			adjustment.newObjects = existing.newObjects;
			adjustment.castTiles = existing.castTiles;
		}
		miniEvent.tierOneAdjustments[entity.entityId] = adjustment;
		return adjustment;
	}

	/// <summary>The caster's part of the mini event: it plays the ability's animation.</summary>
	protected internal AbilityAdjustment Animate(MiniEvent miniEvent)
	{
		AbilityAdjustment adjustment = Adjust<AbilityAdjustment>(miniEvent, parent);
		parent.lastAnimation = animationType;
		animateMe = true;
		return adjustment;
	}

	/// <summary>Shows the tile as touched in that way by the adjustment.</summary>
	protected internal static void Mark(Adjustment adjustment, TileIndicatorUtility.tileIndicatorType kind, HexCoordinates tile)
	{
		List<HexCoordinates> tiles;
		if (!adjustment.castTiles.TryGetValue(kind, out tiles))
		{
			tiles = new List<HexCoordinates>();
			adjustment.castTiles.Add(kind, tiles);
		}
		if (!tiles.Contains(tile))
		{
			tiles.Add(new HexCoordinates(tile.X, tile.Z));
		}
	}

	/// <summary>The caster hits the unit: the Damage (negative heals) and the Effect for Duration turns, by the meta.</summary>
	protected internal void Hit(BattleSimulation sim, BattleUnitSerializable target, float damage, MiniEvent miniEvent)
	{
		if (damage != 0f)
		{
			BattleRules.Damage(sim.battleData, target, damage, parent.unitId, miniEvent);
		}
		EffectUtility.EffectEnum effect;
		if (target.health > 0f && Enum.TryParse(Text("Effect"), out effect))
		{
			EffectUtility.Apply(sim.battleData, target, effect, (int)Number("Duration"), miniEvent);
		}
	}

	/// <summary>
	/// What would happen if the owner made this move with this ability: the state after it and its
	/// mini events, computed on a copy (bs is left as it is) as the simulation would at the owner's
	/// turn (cooldowns counted down, this ability's Execute), on the battle grid's map when there is
	/// one (or on map). With visibleTiles, the units and map objects the player cannot see are left out
	/// of the copy, so the guess shows only what the player knows; null means no filter. The result is
	/// the same for the same state and move.
	/// </summary>
	public Tuple<BattleSerializable, List<MiniEvent>> WhatWillHappen(Move move, BattleSerializable bs, ICollection<HexCoordinates> visibleTiles, BattleMap map = null)
	{
		var copy = (BattleSerializable)bs.CreateCopy();
		var events = new List<MiniEvent>();
		BattleUnitSerializable caster;
		if (parent == null || move == null || abilityPos < 1 || !copy.battleUnits.TryGetValue(parent.unitId, out caster))
		{
			return Tuple.Create(copy, events);
		}
		if (visibleTiles != null)
		{
			Hide(copy, caster, visibleTiles);
		}
		GameSettings rules = MasterSettings.instance != null ? MasterSettings.instance.gameSettings : null;
		var sim = new BattleSimulation(copy, rules, map ?? ViewMap(), null, null);
		copy.removedObjects.Clear();
		if (caster.health > 0f)
		{
			foreach (AbilityInstance ability in caster.Abilities())
			{
				if (ability != null && ability.remainingCooldown > 0)
				{
					ability.remainingCooldown--;
				}
			}
		}
		AbilityInstance mirror = caster.Abilities()[abilityPos - 1];
		bool slot = move.action >= BattleUnitSerializable.UnitAction.abilityOne && move.action <= BattleUnitSerializable.UnitAction.ultimate;
		if (mirror != null && caster.health > 0f && (!slot || mirror.remainingCooldown <= 0 || ReferenceEquals(move, channelMove)))
		{
			events = mirror.Execute(sim, ReferenceEquals(move, channelMove) ? mirror.channelMove : Move.CopyOf(move)) ?? events;
		}
		return Tuple.Create(copy, events);
	}

	/// <summary>Takes the units and objects the player can't see out of a copied state (not out of its unit list).</summary>
	static void Hide(BattleSerializable copy, BattleUnitSerializable caster, ICollection<HexCoordinates> visibleTiles)
	{
		TeamUtility.TeamType team = copy.GetTeamFromUnit(caster);
		foreach (BattleUnitSerializable unit in copy.battleUnits.Values)
		{
			HexCoordinates tile = BattleRules.Tile(unit);
			if (unit != caster && !visibleTiles.Contains(tile))
			{
				copy.unitTurnOrder.Remove(unit.unitId);
				List<int> ids;
				if (copy.playerPositions.TryGetValue(tile, out ids) && ids.Remove(unit.unitId) && ids.Count == 0)
				{
					copy.playerPositions.Remove(tile);
				}
			}
		}
		foreach (AbilityObjectSerializable aos in new List<AbilityObjectSerializable>(copy.battleObjects.Values))
		{
			HexCoordinates tile = BattleRules.Tile(aos);
			if (!visibleTiles.Contains(tile) || BattleVision.HiddenFrom(copy, team, aos))
			{
				copy.battleObjects.Remove(aos.entityId);
				List<int> ids;
				if (copy.objectPositions.TryGetValue(tile, out ids) && ids.Remove(aos.entityId) && ids.Count == 0)
				{
					copy.objectPositions.Remove(tile);
				}
			}
		}
	}

	/// <summary>The map of the battle grid on the screen, for previews; null without one (headless).</summary>
	public static BattleMap ViewMap()
	{
		return HexGrid._instance != null ? HexGrid._instance.map : null;
	}
}
