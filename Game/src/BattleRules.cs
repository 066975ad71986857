using System;
using System.Collections.Generic;

/// <summary>
/// The changes a turn makes to a battle state, each recorded as an adjustment in a mini event:
/// moving and turning entities, damage and healing, deaths, and map objects coming and going.
/// The simulation's own actions and the abilities (AbilityInstance.Execute) change the state
/// through these, so the positions, the score and the deaths stay in step with what is shown.
/// </summary>
public static class BattleRules
{
	/// <summary>The column key of the position dictionaries: the entity's tile at height 0.</summary>
	public static HexCoordinates Tile(EntitySerializable entity)
	{
		return new HexCoordinates(entity.gridX, entity.gridZ);
	}

	/// <summary>Adds a tier-two adjustment to the mini event, under its entity's id.</summary>
	public static void TierTwo(MiniEvent miniEvent, TierTwoAdjustment adjustment)
	{
		List<TierTwoAdjustment> list;
		if (!miniEvent.tierTwoAdjustments.TryGetValue(adjustment.parent.entityId, out list))
		{
			list = new List<TierTwoAdjustment>();
			miniEvent.tierTwoAdjustments.Add(adjustment.parent.entityId, list);
		}
		list.Add(adjustment);
	}

	/// <summary>The entity's tier-one adjustment in the mini event, made when it has none yet.</summary>
	public static TierOneAdjustment TierOne(MiniEvent miniEvent, EntitySerializable entity)
	{
		TierOneAdjustment adjustment;
		if (!miniEvent.tierOneAdjustments.TryGetValue(entity.entityId, out adjustment))
		{
			adjustment = new TierOneAdjustment();
			adjustment.parent = entity;
			adjustment.tileAdjustment.moveType = MoveType.INSTANT;
			miniEvent.tierOneAdjustments.Add(entity.entityId, adjustment);
		}
		return adjustment;
	}

	/// <summary>Puts a unit or map object on the tile, keeping the position dictionaries (units: living ones only).</summary>
	public static void Place(BattleSerializable bs, EntitySerializable entity, HexCoordinates tile)
	{
		bool isUnit = entity is BattleUnitSerializable;
		var positions = isUnit ? bs.playerPositions : bs.objectPositions;
		RemoveFrom(positions, Tile(entity), entity.entityId);
		entity.gridX = tile.X;
		entity.gridZ = tile.Z;
		if (!isUnit || ((BattleUnitSerializable)entity).health > 0f)
		{
			List<int> ids;
			if (!positions.TryGetValue(Tile(entity), out ids))
			{
				ids = new List<int>();
				positions.Add(Tile(entity), ids);
			}
			ids.Add(entity.entityId);
		}
	}

	static void RemoveFrom(Dictionary<HexCoordinates, List<int>> positions, HexCoordinates tile, int id)
	{
		List<int> ids;
		if (positions.TryGetValue(tile, out ids))
		{
			ids.Remove(id);
			if (ids.Count == 0)
			{
				positions.Remove(tile);
			}
		}
	}

	/// <summary>
	/// Moves the entity to the tile: LINEAR, INSTANT and FALL record the offset as its own movement,
	/// FORCE (pushed) as the force. Offsets add up over one mini event.
	/// </summary>
	public static TierOneAdjustment MoveEntity(BattleSerializable bs, EntitySerializable entity, HexCoordinates to, MoveType moveType, MiniEvent miniEvent)
	{
		TierOneAdjustment adjustment = TierOne(miniEvent, entity);
		adjustment.tileAdjustment.moveType = moveType;
		MoveDirection offset = moveType == MoveType.FORCE ? adjustment.tileAdjustment.force : adjustment.tileAdjustment.actualMovement;
		offset.dx = (sbyte)(offset.dx + to.X - entity.gridX);
		offset.dz = (sbyte)(offset.dz + to.Z - entity.gridZ);
		Place(bs, entity, to);
		return adjustment;
	}

	/// <summary>Turns the entity to the facing.</summary>
	public static TierOneAdjustment Face(EntitySerializable entity, DirectionUtility.sideHexagonDirections facing, MiniEvent miniEvent)
	{
		TierOneAdjustment adjustment = TierOne(miniEvent, entity);
		adjustment.tileFacing = facing;
		entity.hexDirection = facing;
		return adjustment;
	}

	/// <summary>
	/// Deals damage (negative: heals, up to the unit's maximum health) to a living unit, writes it
	/// to the attacker's score (attackerId -1: nobody's) and kills the unit when its health is gone.
	/// Null for a dead target.
	/// </summary>
	public static DamageAdjustment Damage(BattleSerializable bs, BattleUnitSerializable target, float damage, int attackerId, MiniEvent miniEvent)
	{
		if (target.health <= 0f)
		{
			return null;
		}
		if (damage < 0f && target.maxHealth > 0f)
		{
			damage = Math.Max(damage, target.health - target.maxHealth);
		}
		target.health -= damage;
		var adjustment = new DamageAdjustment();
		adjustment.parent = target;
		adjustment.damage = damage;
		adjustment.attackerId = attackerId;
		TierTwo(miniEvent, adjustment);
		ScoreEntry attacker;
		if (damage > 0f && bs.scoreboard.unitData.TryGetValue(attackerId, out attacker) && attacker != null)
		{
			var key = new DamageBreakdownKey(attackerId, target.unitId);
			DamageBreakdownValue sum;
			if (!attacker.damageHistory.TryGetValue(key, out sum))
			{
				sum = new DamageBreakdownValue();
				attacker.damageHistory.Add(key, sum);
			}
			sum.damage += damage;
		}
		if (target.health <= 0f)
		{
			Kill(bs, target, attackerId, miniEvent);
		}
		return adjustment;
	}

	/// <summary>
	/// The unit dies where it stands: its body stays on the tile, it leaves the living positions,
	/// and the killer (killerId -1: nobody) scores it.
	/// </summary>
	public static void Kill(BattleSerializable bs, BattleUnitSerializable unit, int killerId, MiniEvent miniEvent)
	{
		RemoveFrom(bs.playerPositions, Tile(unit), unit.unitId);
		unit.health = 0f;
		unit.bodyTile = Tile(unit);
		unit.lastAnimation = AnimationType.DEATH;
		var death = new DeathAdjustment();
		death.parent = unit;
		miniEvent.tierThreeAdjustments[unit.unitId] = death;
		ScoreEntry killer;
		if (killerId != unit.unitId && bs.scoreboard.unitData.TryGetValue(killerId, out killer) && killer != null)
		{
			killer.kills.Add(unit.unitId);
		}
	}

	/// <summary>A new map object of the owner's ability on the tile (made, or a plain one), shown as it appears with the owner's adjustment.</summary>
	public static AbilityObjectSerializable AddObject(BattleSerializable bs, BattleUnitSerializable owner, AbilityUtility.AbilityEnum abilityType, HexCoordinates tile, MiniEvent miniEvent, AbilityObjectSerializable made = null)
	{
		var aos = made ?? new AbilityObjectSerializable();
		aos.entityId = bs.NewEntityId();
		aos.abilityType = abilityType;
		aos.parent = owner;
		aos.hexDirection = owner.hexDirection;
		Place(bs, aos, tile);
		bs.battleObjects.Add(aos.entityId, aos);
		owner.mapObjects.Add(aos.entityId);
		TierOne(miniEvent, owner).newObjects.Add(Tuple.Create(new HexCoordinates(tile.X, tile.Z, tile.Height), aos));
		return aos;
	}

	/// <summary>Takes the map object off the map; it dissipates in the mini event.</summary>
	public static void RemoveObject(BattleSerializable bs, AbilityObjectSerializable aos, MiniEvent miniEvent)
	{
		RemoveFrom(bs.objectPositions, Tile(aos), aos.entityId);
		bs.battleObjects.Remove(aos.entityId);
		bs.removedObjects[aos.entityId] = aos;
		var dissipate = new DissipateAdjustment();
		dissipate.parent = aos;
		dissipate.tileAdjustment.moveType = MoveType.INSTANT;
		miniEvent.tierOneAdjustments[aos.entityId] = dissipate;
	}
}
