using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

/// <summary>
/// A bot's mind for one player's units: it reads the simulation and acts through a bot's hands.
///
/// It deploys its units on its team's free deploy tiles facing the enemy, then gives each living
/// unit a premove before its turn: the soonest unit without one is planned first. The candidates
/// are the moves the unit's abilities allow (off cooldown, targets in their range and line), and a
/// skip; each is scored on what the ability says would happen (WhatWillHappen): damage to enemies
/// and kills up, damage to its own team down, then being near an enemy. Thinking spreads over the
/// steps within the budget. A queued premove that no longer does what it was chosen for is
/// cancelled and planned again. EASY takes one of a few candidates at random, NORMAL scores half of
/// them with some noise, HARD all of them. The choices depend only on the state and the seed.
/// </summary>
public class BattleBot
{
	public readonly int playerId;
	public readonly BotDifficulty difficulty;
	public readonly System.Random random;
	/// <summary>Where the bot writes what it thinks.</summary>
	public Action<string> log;

	static readonly DirectionUtility.sideHexagonDirections[] FACINGS = {
		DirectionUtility.sideHexagonDirections.northEast, DirectionUtility.sideHexagonDirections.east,
		DirectionUtility.sideHexagonDirections.southEast, DirectionUtility.sideHexagonDirections.southWest,
		DirectionUtility.sideHexagonDirections.west, DirectionUtility.sideHexagonDirections.northWest };

	/// <summary>Targets without an enemy on them tried per ability.</summary>
	const int EMPTY_TILES = 4;

	// The plan being thought: the unit, the turn of the state it was made on, the candidates still
	// to score, and the best so far.
	int planUnit = -1;
	int planTurn = -1;
	List<Move> candidates;
	int nextCandidate;
	Move best;
	float bestScore;
	// Each queued premove: the turn it was chosen on and the score it had then.
	readonly Dictionary<int, KeyValuePair<int, float>> queued = new Dictionary<int, KeyValuePair<int, float>>();

	public BattleBot(int playerId, int seed, BotDifficulty difficulty)
	{
		this.playerId = playerId;
		this.difficulty = difficulty;
		random = new System.Random(seed);
	}

	/// <summary>
	/// Thinks for at most thinkingBudgetMs and acts through hands; milliseconds is the simulation
	/// step. Returns the milliseconds of thinking used.
	/// </summary>
	public float Play(BattleSimulation sim, IBattleBotHands hands, float milliseconds, float thinkingBudgetMs)
	{
		Stopwatch watch = Stopwatch.StartNew();
		BattleSerializable bs = sim.battleData;
		if (bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment)
		{
			Deploy(sim, hands);
		}
		else if (bs.levelPhase == BattleSerializable.LevelPhaseType.BattleExecution || bs.levelPhase == BattleSerializable.LevelPhaseType.Pause)
		{
			Recheck(sim, hands);
			// At least one candidate is scored each step, so a bot with no budget left still gets on.
			do
			{
				if (!Think(sim, hands))
				{
					break;
				}
			} while (watch.Elapsed.TotalMilliseconds < thinkingBudgetMs);
		}
		return (float)watch.Elapsed.TotalMilliseconds;
	}

	/// <summary>True when the bot must act soon: it has units to deploy, or its unit is next without an order.</summary>
	public bool Hurried(BattleSimulation sim)
	{
		BattleSerializable bs = sim.battleData;
		if (bs.levelPhase == BattleSerializable.LevelPhaseType.BattleDeployment)
		{
			return Units(bs).Exists(unit => !bs.unitTurnOrder.Contains(unit.unitId));
		}
		BattleUnitSerializable next = sim.ActiveUnit;
		return next != null && Mine(bs, next) && NeedsOrder(next);
	}

	List<BattleUnitSerializable> Units(BattleSerializable bs)
	{
		var units = new List<BattleUnitSerializable>();
		foreach (BattleUnitSerializable unit in bs.battleUnits.Values)
		{
			if (Mine(bs, unit))
			{
				units.Add(unit);
			}
		}
		return units;
	}

	bool Mine(BattleSerializable bs, BattleUnitSerializable unit)
	{
		BattlePlayerSerializable player = bs.GetPlayerFromUnit(unit.unitId);
		return player != null && player.playerId == playerId;
	}

	static bool NeedsOrder(BattleUnitSerializable unit)
	{
		return unit.health > 0f && unit.premove == null && unit.currentlyChanneledAbility() == null;
	}

	/// <summary>Each unit not yet deployed goes on a free tile of its area (the nearest to the enemy, or any for EASY), facing the enemy.</summary>
	void Deploy(BattleSimulation sim, IBattleBotHands hands)
	{
		BattleSerializable bs = sim.battleData;
		foreach (BattleUnitSerializable unit in Units(bs))
		{
			List<HexCoordinates> free = sim.FreeDeployTiles(unit.unitId);
			if (bs.unitTurnOrder.Contains(unit.unitId) || unit.health <= 0f || free.Count == 0)
			{
				continue;
			}
			Vector3 enemy = EnemyCentre(sim, bs.GetTeamFromUnit(unit));
			HexCoordinates tile = free[random.Next(free.Count)];
			if (difficulty != BotDifficulty.EASY)
			{
				free.Sort((a, b) => Vector3.Distance(World(a), enemy).CompareTo(Vector3.Distance(World(b), enemy)));
				tile = free[random.Next(Math.Min(difficulty == BotDifficulty.HARD ? 1 : 3, free.Count))];
			}
			hands.Deploy(unit.unitId, tile, DirectionUtility.GetDirectionBetweenTwoVectors(World(tile), enemy));
		}
	}

	/// <summary>Where the enemies are: their deploy areas' centre (or the map's).</summary>
	static Vector3 EnemyCentre(BattleSimulation sim, TeamUtility.TeamType team)
	{
		var tiles = new List<HexCoordinates>();
		foreach (BattleTeamSerializable other in sim.battleData.battleTeams)
		{
			if (other.teamType != team)
			{
				tiles.AddRange(other.deployArea);
			}
		}
		if (tiles.Count == 0 && sim.map != null)
		{
			tiles.AddRange(sim.map.tiles.Keys);
		}
		Vector3 sum = Vector3.zero;
		tiles.ForEach(tile => sum += World(tile));
		return tiles.Count == 0 ? sum : sum / tiles.Count;
	}

	static Vector3 World(HexCoordinates tile)
	{
		return HexCoordinates.ToWorldPosition(new HexCoordinates(tile.X, tile.Z));
	}

	/// <summary>
	/// Once a turn has passed, a queued premove is scored again; one that now does less than it was
	/// chosen for (its target moved or died) is cancelled. EASY never looks back.
	/// </summary>
	void Recheck(BattleSimulation sim, IBattleBotHands hands)
	{
		BattleSerializable bs = sim.battleData;
		foreach (int unitId in new List<int>(queued.Keys))
		{
			BattleUnitSerializable unit;
			if (!bs.battleUnits.TryGetValue(unitId, out unit) || unit.premove == null || unit.health <= 0f)
			{
				queued.Remove(unitId);
				continue;
			}
			if (difficulty == BotDifficulty.EASY || queued[unitId].Key == bs.turnCounter)
			{
				continue;
			}
			float now = Score(sim, unit, unit.premove);
			float then = queued[unitId].Value;
			queued[unitId] = new KeyValuePair<int, float>(bs.turnCounter, now);
			if (now < then - 5f)
			{
				Log("cancels the premove of unit " + unitId + ": " + Move.Describe(unit.premove));
				hands.CancelPremove(unitId);
				queued.Remove(unitId);
			}
		}
	}

	/// <summary>One piece of thinking: starts a plan, scores a candidate, or queues the best. False when there is nothing to do.</summary>
	bool Think(BattleSimulation sim, IBattleBotHands hands)
	{
		BattleSerializable bs = sim.battleData;
		BattleUnitSerializable unit;
		if (planUnit < 0 || planTurn != bs.turnCounter || !bs.battleUnits.TryGetValue(planUnit, out unit) || !NeedsOrder(unit))
		{
			unit = null;
			foreach (int unitId in bs.unitTurnOrder)
			{
				BattleUnitSerializable candidate = bs.battleUnits[unitId];
				if (Mine(bs, candidate) && NeedsOrder(candidate))
				{
					unit = candidate;
					break;
				}
			}
			if (unit == null)
			{
				planUnit = -1;
				return false;
			}
			Plan(sim, unit);
			return true;
		}
		if (nextCandidate < candidates.Count)
		{
			Move move = candidates[nextCandidate++];
			float score = Score(sim, unit, move) + (difficulty == BotDifficulty.NORMAL ? (float)random.NextDouble() * 6f : 0f);
			if (score > bestScore)
			{
				best = move;
				bestScore = score;
			}
			return true;
		}
		hands.Premove(unit.unitId, best);
		if (unit.premove == null)
		{
			// Refused: the unit turns to face the enemy instead.
			Log("premove refused for unit " + unit.unitId + ": " + Move.Describe(best));
			hands.Premove(unit.unitId, Skip(sim, unit));
		}
		else
		{
			Log("unit " + unit.unitId + " will " + Move.Describe(best) + " (score " + bestScore + ")");
		}
		queued[unit.unitId] = new KeyValuePair<int, float>(bs.turnCounter, Move.Same(unit.premove, best) ? bestScore : float.MinValue);
		planUnit = -1;
		return unit.premove != null;
	}

	/// <summary>The unit's candidates for this difficulty; a skip toward the enemy is the plan until a better one is found.</summary>
	void Plan(BattleSimulation sim, BattleUnitSerializable unit)
	{
		planUnit = unit.unitId;
		planTurn = sim.battleData.turnCounter;
		best = Skip(sim, unit);
		bestScore = Score(sim, unit, best);
		candidates = Candidates(sim, unit);
		int keep = difficulty == BotDifficulty.EASY ? 3 : difficulty == BotDifficulty.NORMAL ? (candidates.Count + 1) / 2 : candidates.Count;
		if (keep < candidates.Count)
		{
			var sample = new List<Move>();
			for (int i = 0; i < keep; i++)
			{
				int pick = random.Next(candidates.Count);
				sample.Add(candidates[pick]);
				candidates.RemoveAt(pick);
			}
			candidates = sample;
		}
		nextCandidate = 0;
		if (difficulty == BotDifficulty.EASY)
		{
			// EASY takes one of its few at random (the skip too), without scoring them.
			int pick = random.Next(candidates.Count + 1);
			best = pick < candidates.Count ? candidates[pick] : best;
			nextCandidate = candidates.Count;
		}
	}

	/// <summary>
	/// Every move the unit's abilities allow now: each ability off cooldown by the unit's turn, aimed
	/// at each map tile in its range (on its lines when it needs a straight line). A tile with an enemy
	/// is tried from each side; of the other tiles no farther from the nearest enemy than the unit, the
	/// few nearest it, with the facing toward it.
	/// </summary>
	List<Move> Candidates(BattleSimulation sim, BattleUnitSerializable unit)
	{
		var moves = new List<Move>();
		BattleSerializable bs = sim.battleData;
		HexCoordinates origin = BattleRules.Tile(unit);
		int near = Distance(sim, unit, origin);
		var empty = new List<Move>();
		var tiles = sim.map != null && sim.map.tiles.Count > 0 ? new List<HexCoordinates>(sim.map.tiles.Keys) : new List<HexCoordinates>();
		foreach (AbilityInstance ability in unit.Abilities())
		{
			if (ability == null || ability.id == AbilityUtility.AbilityEnum.zeeNoUlt || ability.remainingCooldown > 1 || ability.abilityPos < 1)
			{
				continue;
			}
			var action = (BattleUnitSerializable.UnitAction)ability.abilityPos;
			// An ability cast facing outward toward its target does the same for every target in one direction.
			bool outward = ability.am != null && ability.am.faceType == AbilityMeta.abilityFacingType.FIXED_OUTWARD;
			var directions = new HashSet<DirectionUtility.sideHexagonDirections>();
			foreach (HexCoordinates tile in tiles)
			{
				int distance = HexCoordinates.DistanceBetweenTwoCoordinates(origin, tile);
				if (distance < ability.minRange || distance > ability.maxRange
					|| (ability.am != null && ability.am.hardLineDirection && !AbilityInstance.OnLine(origin, tile))
					|| (outward && distance > 0 && !directions.Add(DirectionUtility.GetDirectionBetweenTwoVectors(World(origin), World(tile)))))
				{
					continue;
				}
				var offset = new MoveDirection((sbyte)(tile.X - origin.X), (sbyte)(tile.Z - origin.Z), Toward(sim, unit, tile));
				BattleUnitSerializable there = bs.GetUnitAtCoordinates(new HexCoordinates(tile.X, tile.Z));
				if (there != null && there.health > 0f && bs.GetTeamFromUnit(there) != bs.GetTeamFromUnit(unit))
				{
					foreach (DirectionUtility.sideHexagonDirections facing in FACINGS)
					{
						moves.Add(new Move(action, new MoveDirection(offset.dx, offset.dz, facing)));
					}
				}
				else if (Distance(sim, unit, tile) <= near)
				{
					empty.Add(new Move(action, offset));
				}
			}
			// Of the other tiles, the few nearest the enemy.
			moves.AddRange(empty.OrderBy(move => Distance(sim, unit, move.moveDirection.newHexCoordinates(origin))).Take(EMPTY_TILES));
			empty.Clear();
		}
		return moves;
	}

	/// <summary>Turns toward the nearest enemy, staying on its tile.</summary>
	Move Skip(BattleSimulation sim, BattleUnitSerializable unit)
	{
		return new Move(BattleUnitSerializable.UnitAction.skip, new MoveDirection(Toward(sim, unit, BattleRules.Tile(unit))));
	}

	/// <summary>The facing from tile toward the nearest living enemy (or the enemy's side).</summary>
	DirectionUtility.sideHexagonDirections Toward(BattleSimulation sim, BattleUnitSerializable unit, HexCoordinates tile)
	{
		BattleUnitSerializable enemy = Nearest(sim, sim.battleData, unit, tile);
		Vector3 goal = enemy != null ? World(BattleRules.Tile(enemy)) : EnemyCentre(sim, sim.battleData.GetTeamFromUnit(unit));
		return World(tile) == goal ? unit.hexDirection : DirectionUtility.GetDirectionBetweenTwoVectors(World(tile), goal);
	}

	/// <summary>The living enemy nearest to tile that the unit's team can see (every one without fog of war).</summary>
	BattleUnitSerializable Nearest(BattleSimulation sim, BattleSerializable bs, BattleUnitSerializable unit, HexCoordinates tile)
	{
		TeamUtility.TeamType team = bs.GetTeamFromUnit(unit);
		HashSet<HexCoordinates> visible = sim.rules != null && sim.rules.fogOfWar ? BattleVision.VisibleTiles(bs, team) : null;
		BattleUnitSerializable nearest = null;
		int nearestDistance = int.MaxValue;
		foreach (BattleUnitSerializable other in bs.battleUnits.Values)
		{
			HexCoordinates at = BattleRules.Tile(other);
			int distance = HexCoordinates.DistanceBetweenTwoCoordinates(tile, at);
			if (other.health > 0f && bs.unitTurnOrder.Contains(other.unitId) && bs.GetTeamFromUnit(other) != team
				&& (visible == null || visible.Contains(at)) && distance < nearestDistance)
			{
				nearest = other;
				nearestDistance = distance;
			}
		}
		return nearest;
	}

	/// <summary>Tiles from tile to the nearest enemy it knows of; 0 when it knows of none.</summary>
	int Distance(BattleSimulation sim, BattleUnitSerializable unit, HexCoordinates tile)
	{
		BattleUnitSerializable enemy = Nearest(sim, sim.battleData, unit, tile);
		return enemy == null ? 0 : HexCoordinates.DistanceBetweenTwoCoordinates(tile, BattleRules.Tile(enemy));
	}

	/// <summary>
	/// How good the move is: the enemies' health lost (and 40 a kill), less one and a half times its
	/// own team's (and 60 a death), less the tiles from where the unit ends up (a channel's target
	/// tile for one cast on a tile) to the nearest enemy.
	/// </summary>
	float Score(BattleSimulation sim, BattleUnitSerializable unit, Move move)
	{
		BattleSerializable bs = sim.battleData;
		AbilityInstance ability = unit.GetAbilityForAction(move.action);
		if (ability == null)
		{
			return -Distance(sim, unit, BattleRules.Tile(unit));
		}
		TeamUtility.TeamType team = bs.GetTeamFromUnit(unit);
		HashSet<HexCoordinates> visible = sim.rules != null && sim.rules.fogOfWar ? BattleVision.VisibleTiles(bs, team) : null;
		BattleSerializable after = ability.WhatWillHappen(move, bs, visible, sim.map).Item1;
		float score = 0f;
		foreach (BattleUnitSerializable before in bs.battleUnits.Values)
		{
			BattleUnitSerializable then;
			if (before.health <= 0f || !after.battleUnits.TryGetValue(before.unitId, out then))
			{
				continue;
			}
			float lost = before.health - Math.Max(0f, then.health);
			bool ally = bs.GetTeamFromUnit(before) == team;
			score += ally ? -1.5f * lost : lost;
			if (then.health <= 0f)
			{
				score += ally ? -60f : 40f;
			}
		}
		BattleUnitSerializable self = after.battleUnits[unit.unitId];
		HexCoordinates end = BattleRules.Tile(self);
		AbilityInstance mirror = self.Abilities()[ability.abilityPos - 1];
		if (mirror != null && mirror.channelMove != null && mirror.am != null && mirror.am.targetsTile)
		{
			end = mirror.channelMove.moveDirection.newHexCoordinates(end);
		}
		return score - Distance(sim, unit, end);
	}

	void Log(string message)
	{
		if (log != null)
		{
			log("bot " + playerId + " " + message);
		}
	}
}
