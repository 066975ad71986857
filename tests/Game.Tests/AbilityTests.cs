/*
 * Exercises the Brawler and Spatulamancer abilities, their previews, area shapes and a whole
 * headless battle against a live BattleSimulation. Every fact first calls Fight, which builds a
 * two-player lobby battle, ticks it into BattleExecution and fills the shared sim and unit fields;
 * Put then moves units by hand. Act makes a chosen unit take the next turn with a given premove
 * and returns the mini events that the TurnEnded handler stored in turns for that unit. The last
 * fact instead lets Choose pick each active unit's order from WhatWillHappen previews and ticks
 * until the battle exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using Xunit;

/// <summary>
/// The jobs' abilities, passive and effects through the simulation: a lobby battle of a Brawler and
/// a Spatulamancer a team on the shipped map (a hexagon of radius 4 round 0,0), units placed by
/// hand, each premove carried out at its unit's turn.
/// </summary>
public class AbilityTests
{
	const BattleUnitSerializable.UnitAction ONE = BattleUnitSerializable.UnitAction.abilityOne, TWO = BattleUnitSerializable.UnitAction.abilityTwo,
		THREE = BattleUnitSerializable.UnitAction.abilityThree, FOUR = BattleUnitSerializable.UnitAction.abilityFour;
	const DirectionUtility.sideHexagonDirections EAST = DirectionUtility.sideHexagonDirections.east, WEST = DirectionUtility.sideHexagonDirections.west,
		NE = DirectionUtility.sideHexagonDirections.northEast;

	internal BattleSimulation sim;
	internal BattleUnitSerializable brawler, spatula, enemyBrawler, enemySpatula;
	/// <summary>
	/// Each unit's mini events from its most recent ended turn, keyed by unit id; a later turn of
	/// the same unit overwrites the entry, so Act sees only the turn it just ran.
	/// </summary>
	readonly Dictionary<int, List<MiniEvent>> turns = new Dictionary<int, List<MiniEvent>>();
	/// <summary>
	/// Read through sim on every use, so it follows the simulation's current battle data.
	/// </summary>
	BattleSerializable bs { get { return sim.battleData; } }

	/// <summary>The battle at its first turn; no time damage unless drain.</summary>
	internal void Fight(string gameTypeHash = null, bool drain = false)
	{
		// Base content is loaded only when the Lua Etherwarp ability or the Spatulamancer job is
		// missing from the meta maps; when both are present the load is skipped.
		if (!AbilitiesMeta.instance.abilityMap.ContainsKey(AbilityUtility.AbilityEnum.LuaCasting_Etherwarp) || !JobsMeta.instance.jobMap.ContainsKey(JobUtility.JobEnum.Spatulamancer))
		{
			MasterSettings.LoadContent(ContentSource.Base.folder);
		}
		var rules = new GameSettings();
		rules.gameTypeHash = gameTypeHash;
		// Only the headless battle fact passes drain true; with a multiplier of 0 the other facts
		// can assert exact health values after many ticks.
		rules.healthDrainPerSecondMultiplier = drain ? 1f : 0f;
		var lobby = new GameLobbyXML();
		lobby.ServerInit();
		lobby.AddRandomTeam();
		lobby.AddRandomTeam();
		// Two players, each moved to the team with its own index and given a Brawler then a
		// Spatulamancer; that add order is what makes units[0] the Brawler and units[1] the
		// Spatulamancer below.
		for (int i = 0; i < 2; i++)
		{
			int player = lobby.AddPlayerToLobby(new TyrantServerClient(null));
			Assert.True(lobby.ForceMovePlayer(player, lobby.activePlayableTeams[player].teamType));
			Assert.True(lobby.AddUnitIfAllowed(player, JobUtility.JobEnum.Brawler, GenderUtility.GenderEnum.MALE, rules));
			Assert.True(lobby.AddUnitIfAllowed(player, JobUtility.JobEnum.Spatulamancer, GenderUtility.GenderEnum.FEMALE, rules));
		}
		sim = new BattleSimulation(lobby.BuildBattle(rules), rules, BattleMap.FromCellData(new HexCellDataList().Load()), new SimulationSettings(), null);
		// Attached before StartBattle so no ended turn goes unrecorded.
		sim.TurnEnded += id => turns[id] = sim.GetLastTurnMiniEvents();
		sim.StartBattle();
		// Ticks of 20 seconds until the battle reaches BattleExecution; the bound of 100000 ticks
		// turns a phase that never comes into a failed assertion instead of an endless loop.
		for (int i = 0; bs.levelPhase != BattleSerializable.LevelPhaseType.BattleExecution; i++)
		{
			Assert.True(i < 100000);
			sim.Tick(20f);
		}
		// Units of the first player of each team, in the order they were added.
		List<BattleUnitSerializable> ours = bs.battleTeams[0].battlePlayers[0].units, theirs = bs.battleTeams[1].battlePlayers[0].units;
		brawler = ours[0];
		spatula = ours[1];
		enemyBrawler = theirs[0];
		enemySpatula = theirs[1];
		// Start positions on the hexagon of radius 4: the Brawlers on row z 0 at x -3 and 3, six
		// tiles apart, facing each other; facts move units again with Put as they need.
		Put(brawler, -3, 0, EAST);
		Put(spatula, -3, 1, EAST);
		Put(enemyBrawler, 3, 0, WEST);
		Put(enemySpatula, 3, -1, WEST);
	}

	internal void Put(BattleUnitSerializable unit, int x, int z, DirectionUtility.sideHexagonDirections facing)
	{
		BattleRules.Place(bs, unit, new HexCoordinates(x, z));
		unit.hexDirection = facing;
	}

	/// <summary>
	/// Moves hold the target as an offset from the unit's tile: a unit at (-3, 0) aimed at (1, 0)
	/// gets dx 4 and dz 0.
	/// </summary>
	internal static Move Aim(BattleUnitSerializable.UnitAction slot, BattleUnitSerializable unit, int x, int z, DirectionUtility.sideHexagonDirections facing = DirectionUtility.sideHexagonDirections.northEast)
	{
		return new Move(slot, new MoveDirection((sbyte)(x - unit.gridX), (sbyte)(z - unit.gridZ), facing));
	}

	/// <summary>The unit's turn now, with that premove (none: it goes on with its channel); its mini events.</summary>
	internal List<MiniEvent> Act(BattleUnitSerializable unit, Move move)
	{
		// Putting the unit first in unitTurnOrder and zeroing minimumMoveTimer lets a single
		// 20-second tick run this unit's turn; the assertion after the tick checks that it really
		// did.
		bs.unitTurnOrder.Remove(unit.unitId);
		bs.unitTurnOrder.Insert(0, unit.unitId);
		sim.minimumMoveTimer = 0f;
		if (move != null)
		{
			// A rejected premove fails here rather than at a later assertion.
			Assert.True(sim.AddToMoveQueue(unit.unitId, move, false));
		}
		// Read before the tick, which advances turnCounter; localActivations is looked up by this
		// earlier value.
		int turn = bs.turnCounter;
		sim.Tick(20f);
		Assert.Equal(unit.unitId, sim.localActivations[turn].unitId);
		// If the unit never finished a turn, the dictionary has no entry and this indexer throws
		// KeyNotFoundException.
		return turns[unit.unitId];
	}

	/// <summary>
	/// Sums the damage of the DamageAdjustments among the unit's tier-two adjustments, or 0 when it
	/// has none: one DamageAdjustment of 25 gives 25.
	/// </summary>
	static float Damage(MiniEvent miniEvent, BattleUnitSerializable unit)
	{
		List<TierTwoAdjustment> list;
		return miniEvent.tierTwoAdjustments.TryGetValue(unit.unitId, out list) ? list.OfType<DamageAdjustment>().Sum(d => d.damage) : 0f;
	}

	[Fact]
	public void StrikesHitTheTilesAheadWithTheirDamageKnockbackAndEffects()
	{
		Fight();
		// Slam: the unit ahead takes 20 and is knocked a tile on; the caster turns to it.
		Put(brawler, 0, 0, WEST);
		Put(enemyBrawler, 1, 0, WEST);
		// Single also asserts that the slam produces exactly one mini event.
		MiniEvent slam = Act(brawler, Aim(ONE, brawler, 1, 0)).Single();
		Assert.IsType<AbilityAdjustment>(slam.tierOneAdjustments[brawler.unitId]);
		Assert.Equal(EAST, brawler.hexDirection);
		Assert.Equal(AnimationType.chryssalize, brawler.lastAnimation);
		Assert.Equal(80f, enemyBrawler.health);
		Assert.Equal(new[] { 2, 0 }, new[] { enemyBrawler.gridX, enemyBrawler.gridZ });
		Assert.Equal(MoveType.FORCE, slam.tierOneAdjustments[enemyBrawler.unitId].tileAdjustment.moveType);
		Assert.Contains(new HexCoordinates(1, 0), slam.tierOneAdjustments[brawler.unitId].castTiles[TileIndicatorUtility.tileIndicatorType.DAMAGE]);
		// Slam's remaining cooldown is still 0 after the cast, unlike Pinch's 3 below.
		Assert.Equal(0, brawler.abilityOne.remainingCooldown);

		// Cinder Hand: Pinch blinds the unit ahead for two of its turns; blind, it sees its neighbours only.
		Put(enemySpatula, 0, 1, WEST);
		// Counted before the Pinch so the blinded vision can be compared with it.
		int seen = BattleVision.VisibleTiles(bs, bs.GetTeamFromUnit(enemySpatula)).Count;
		MiniEvent pinch = Act(brawler, Aim(FOUR, brawler, 0, 1)).Single();
		Assert.Equal(90f, enemySpatula.health);
		Effect blind = ((EffectAdjustment)pinch.tierTwoAdjustments[enemySpatula.unitId][1]).effect;
		Assert.Equal(EffectUtility.EffectEnum.Blind, blind.effectType);
		Assert.Same(blind, enemySpatula.debuffs[EffectUtility.EffectEnum.Blind].Single());
		Assert.Equal(3, brawler.abilityFour.remainingCooldown);
		Assert.True(BattleVision.VisibleTiles(bs, bs.GetTeamFromUnit(enemySpatula)).Count < seen);
		// Each waiting turn of the blinded unit counts the Blind down: 2, then 1 after this wait,
		// then removed after the next.
		Act(enemySpatula, new Move(BattleUnitSerializable.UnitAction.wait, new MoveDirection()));
		Assert.Equal(1, blind.turnsRemaining);
		Act(enemySpatula, new Move(BattleUnitSerializable.UnitAction.wait, new MoveDirection()));
		Assert.False(enemySpatula.debuffs.ContainsKey(EffectUtility.EffectEnum.Blind));

		// Cinder Hand: Fire burns every unit in the 120 degree arc two tiles ahead, and marks them (Techs).
		Put(spatula, -2, 0, WEST);
		Put(enemyBrawler, -1, 1, WEST);
		Put(enemySpatula, 0, -1, WEST);
		Put(brawler, -4, 1, WEST);
		MiniEvent fire = Act(spatula, Aim(ONE, spatula, -1, 0)).Single();
		// Fire does 15 to each enemy in the arc: the Brawler from the 80 left by the Slam to 65,
		// the Spatulamancer from the 90 left by the Pinch to 75; the friendly Brawler at (-4, 1),
		// behind the caster, keeps 100.
		Assert.Equal(new[] { 65f, 75f, 100f }, new[] { enemyBrawler.health, enemySpatula.health, brawler.health });
		Assert.Equal(EffectUtility.EffectEnum.Techs, enemyBrawler.debuffs[EffectUtility.EffectEnum.Techs][0].effectType);
		Assert.Equal(2, spatula.abilityOne.remainingCooldown);
		// A Blind effect with id 9 compares as -1, before the Techs debuff, in Effect's ordering.
		Assert.Equal(-1, new Effect { effectType = EffectUtility.EffectEnum.Blind, effectId = 9 }.CompareTo(enemyBrawler.debuffs[EffectUtility.EffectEnum.Techs][0]));
	}

	[Fact]
	public void HeavyShotHitsTheFirstUnitOnItsLineOnly()
	{
		Fight();
		Put(brawler, -1, 0, WEST);
		Put(enemyBrawler, 1, 0, WEST);
		Put(enemySpatula, 2, 0, WEST);
		int cooldown = brawler.abilityTwo.remainingCooldown;
		// Aimed at the empty tile (0, 1), the shot produces no mini events and leaves the cooldown
		// as it was.
		Assert.Empty(Act(brawler, Aim(TWO, brawler, 0, 1)));
		Assert.Equal(cooldown, brawler.abilityTwo.remainingCooldown);
		// From (-1, 0) the shot passes over (0, 0), the projectile tile, and stops at the first
		// unit at (1, 0), which drops from 100 to 65; the unit behind it at (2, 0) keeps 100.
		MiniEvent shot = Act(brawler, Aim(TWO, brawler, 2, 0)).Single();
		Assert.Equal(new[] { 65f, 100f }, new[] { enemyBrawler.health, enemySpatula.health });
		var tiles = shot.tierOneAdjustments[brawler.unitId].castTiles;
		Assert.Equal(new[] { new HexCoordinates(0, 0) }, tiles[TileIndicatorUtility.tileIndicatorType.PROJECTILE]);
		Assert.Equal(new[] { new HexCoordinates(1, 0) }, tiles[TileIndicatorUtility.tileIndicatorType.DAMAGE]);
		Assert.Equal(2, brawler.abilityTwo.remainingCooldown);
	}

	[Fact]
	public void BlinkStrikeVanishesThenAppearsBesideItsTargetAndStrikes()
	{
		Fight();
		Put(brawler, 0, 0, WEST);
		Put(enemyBrawler, 2, 0, WEST);
		// Aimed at the target on (2, 0) with facing EAST, the strike gives two mini events: the
		// cast, then a next-turn appearance at (3, 0), past the target, facing WEST back at it,
		// dealing 25.
		List<MiniEvent> events = Act(brawler, Aim(THREE, brawler, 2, 0, EAST));
		Assert.Equal(2, events.Count);
		Assert.IsType<AbilityAdjustment>(events[0].tierOneAdjustments[brawler.unitId]);
		var appear = Assert.IsType<NextTurnAdjustment>(events[1].tierOneAdjustments[brawler.unitId]);
		Assert.Equal(THREE, appear.abilitySpot);
		Assert.Equal(new[] { 3, 0 }, new[] { brawler.gridX, brawler.gridZ });
		Assert.Equal(WEST, brawler.hexDirection);
		Assert.Equal(25f, Damage(events[1], enemyBrawler));
		Assert.Equal(75f, enemyBrawler.health);
		Assert.IsType<BlinkStrikePresenter>(AbilityPresenter.For(brawler.abilityThree));
	}

	[Fact]
	public void PrismRayChannelsARayThatGrowsTurnsAndIsReleased()
	{
		Fight();
		Put(spatula, 0, 0, WEST);
		Put(enemyBrawler, 2, 0, WEST);
		Put(enemySpatula, 4, 0, WEST);
		AbilityInstance ray = spatula.abilityTwo;
		// No channel yet, so the ray cannot be recast.
		Assert.False(ray.CanRecast());
		// The first cast hits the Brawler two tiles away for 10 but not the Spatulamancer four
		// tiles away; on the next turn both take 10, so the ray reached further as it went on.
		Act(spatula, Aim(TWO, spatula, 1, 0));
		Assert.Equal(new[] { 90f, 100f }, new[] { enemyBrawler.health, enemySpatula.health });
		Assert.NotNull(spatula.currentlyChanneledAbility());
		Assert.True(ray.CanRecast());

		Act(spatula, null);
		Assert.True(ray.continuingChannelThisCast);
		Assert.Equal(new[] { 80f, 90f }, new[] { enemyBrawler.health, enemySpatula.health });

		// Recasting toward (0, 1) turns the caster north-east and moves the channel's target
		// there, with no damage in that turn.
		MiniEvent turned = Act(spatula, Aim(TWO, spatula, 0, 1)).Single();
		Assert.True(ray.recastingThisCast);
		Assert.Empty(turned.tierTwoAdjustments);
		Assert.Equal(NE, spatula.hexDirection);
		Assert.Equal(new HexCoordinates(0, 1), ray.Target(ray.channelMove));

		// END_CHANNEL releases the ray: the channel is cleared and the cooldown of 3 starts.
		Act(spatula, new Move(BattleUnitSerializable.UnitAction.END_CHANNEL, new MoveDirection()));
		Assert.True(ray.releasingChannelThisCast);
		Assert.Null(ray.channel);
		Assert.Equal(3, ray.remainingCooldown);
	}

	[Fact]
	public void EtherWarpChannelsThenWarpsOrFizzles()
	{
		Fight();
		Put(spatula, 0, 0, WEST);
		AbilityInstance warp = spatula.abilityThree;
		// Casting only starts the channel: the target (0, 3) is marked as a movement tile while
		// the caster stays at (0, 0).
		MiniEvent cast = Act(spatula, Aim(THREE, spatula, 0, 3, WEST)).Single();
		Assert.Contains(new HexCoordinates(0, 3), cast.tierOneAdjustments[spatula.unitId].castTiles[TileIndicatorUtility.tileIndicatorType.MOVEMENT]);
		Assert.Equal(new[] { 0, 0 }, new[] { spatula.gridX, spatula.gridZ });
		Assert.Same(warp, spatula.currentlyChanneledAbility().Item2);
		// On the next turn the release moves the caster to (0, 3) with the facing given at the
		// cast.
		Act(spatula, null);
		Assert.True(warp.releasingChannelThisCast);
		Assert.Equal(new[] { 0, 3 }, new[] { spatula.gridX, spatula.gridZ });
		Assert.Equal(WEST, spatula.hexDirection);
		Assert.Equal(3, warp.remainingCooldown);

		// A tile taken by the release makes it fizzle; casting another ability fizzles it too.
		warp.remainingCooldown = 0;
		Act(spatula, Aim(THREE, spatula, 0, 1));
		// The enemy is put on the target tile (0, 1) between the cast and the release, so the
		// release fizzles and the caster stays at (0, 3).
		Put(enemyBrawler, 0, 1, WEST);
		Act(spatula, null);
		Assert.True(warp.fizzlingChannelThisCast);
		Assert.Equal(new[] { 0, 3 }, new[] { spatula.gridX, spatula.gridZ });
		warp.remainingCooldown = 0;
		Act(spatula, Aim(THREE, spatula, 1, 2));
		// Casting the first ability while the warp channels fizzles the warp and ends the channel.
		Act(spatula, Aim(ONE, spatula, 0, 2));
		Assert.True(warp.fizzlingChannelThisCast);
		Assert.Null(spatula.currentlyChanneledAbility());
	}

	[Fact]
	public void TheScriptedEtherWarpDropsAFallingSecretStoneAndWarpsWhenItLands()
	{
		Fight();
		Put(spatula, 0, 0, WEST);
		var scripted = Assert.IsType<LuaAbility>(spatula.abilityFour);
		Assert.IsType<EtherWarpPresenter>(AbilityPresenter.For(scripted));
		// Every aim tile the presenter offers lies within 4 tiles of the caster and holds no unit.
		List<HexCoordinates> aim = AbilityPresenter.For(scripted).AimTiles(scripted, bs);
		Assert.Contains(new HexCoordinates(0, 3), aim);
		Assert.All(aim, tile => Assert.True(HexCoordinates.DistanceBetweenTwoCoordinates(tile, BattleRules.Tile(spatula)) <= 4 && !bs.playerPositions.ContainsKey(tile)));

		// The cast adds one LuaObject, a stone whose script view is meteor, hidden from the enemy
		// team, not a projectile, with a timer of 2.
		MiniEvent cast = Act(spatula, Aim(FOUR, spatula, 0, 3, WEST)).Single();
		var stone = Assert.IsType<LuaObject>(cast.tierOneAdjustments[spatula.unitId].newObjects.Single().Item2);
		Assert.Equal("meteor", stone.Script.Data("view").String);
		Assert.True(BattleVision.HiddenFrom(bs, bs.GetTeamFromUnit(enemySpatula), stone));
		Assert.False(stone.IsProjectile());
		Assert.Equal(2, stone.timer);
		DynValue facing;
		// The call runs inside Contain's scope, which the using block closes even if the call
		// throws; aimed with dz 3, the channel's facing comes back with dz -3.
		using (scripted.Script.Lua.Contain())
		{
			facing = scripted.Script.Call("channelFacing", UserData.Create(new AbilityLua(null, scripted)));
		}
		Assert.Equal(-3, LuaApi.Unwrap<MoveDirection>(facing).dz);

		// The next turn only ticks the stone's timer from 2 to 1.
		MiniEvent fall = Act(spatula, null).Single();
		Assert.IsType<ObjectUpdateAdjustment>(fall.tierOneAdjustments[stone.entityId]);
		Assert.Equal(1, stone.timer);

		// The turn after, the stone dissipates and leaves battleObjects, and a second mini event
		// moves the caster to (0, 3); the cooldown of 4 starts.
		List<MiniEvent> land = Act(spatula, null);
		Assert.IsType<DissipateAdjustment>(land[0].tierOneAdjustments[stone.entityId]);
		Assert.False(bs.battleObjects.ContainsKey(stone.entityId));
		Assert.IsType<NextTurnAdjustment>(land[1].tierOneAdjustments[spatula.unitId]);
		Assert.Equal(new[] { 0, 3 }, new[] { spatula.gridX, spatula.gridZ });
		Assert.True(scripted.releasingChannelThisCast);
		Assert.Equal(4, scripted.remainingCooldown);
	}

	[Fact]
	public void TheSlotWithoutAnUltimateDoesNothing()
	{
		Fight();
		var none = Assert.IsType<UltimateInstance>(brawler.ultimate);
		Assert.Equal(AbilityUtility.AbilityEnum.zeeNoUlt, none.id);
		// The queue rejects an ultimate order for a slot holding zeeNoUlt, and executing it
		// directly yields no mini events.
		Assert.False(sim.AddToMoveQueue(brawler.unitId, Aim(BattleUnitSerializable.UnitAction.ultimate, brawler, 0, 0), false));
		Assert.Empty(none.Execute(sim, Aim(BattleUnitSerializable.UnitAction.ultimate, brawler, -3, 0)));
	}

	[Fact]
	public void TheSpatulamancerDivinesAnEnemyWithAnOrderOnceATurn()
	{
		Fight();
		var divination = new SpatulamancyDivination();
		List<BattleUnitSerializable> ours = bs.battleTeams[0].battlePlayers[0].units;
		HexCoordinates enemy = BattleRules.Tile(enemyBrawler);
		// With no order queued for the enemy, nothing is divined (-1).
		Assert.Equal(-1, divination.Divine(bs, ours, enemy, null));
		Assert.True(sim.AddToMoveQueue(enemyBrawler.unitId, Aim(ONE, enemyBrawler, 2, 0), false));
		// With the enemy's Slam queued, an empty tile list still gives -1 while null gives the
		// enemy's id; a second divination in the same turn gives -1 again.
		Assert.Equal(-1, divination.Divine(bs, ours, enemy, new List<HexCoordinates>()));
		Assert.Equal(enemyBrawler.unitId, divination.Divine(bs, ours, enemy, null));
		Assert.Equal(-1, divination.Divine(bs, ours, enemy, null));
		// The enemy's turn ending does not reopen divination, but the Spatulamancer's own turn
		// ending does.
		Assert.True(divination.TurnEnded(enemyBrawler.unitId));
		Assert.Equal(-1, divination.Divine(bs, ours, enemy, null));
		divination.TurnEnded(spatula.unitId);
		Assert.Equal(enemyBrawler.unitId, divination.Divine(bs, ours, enemy, null));
	}

	[Fact]
	public void APreviewLeavesTheLiveStateUntouchedAndHidesWhatThePlayerCannotSee()
	{
		Fight();
		Put(brawler, 0, 0, WEST);
		Put(enemyBrawler, 1, 0, WEST);
		// The live state is kept as XML so each preview can be checked to leave it unchanged.
		string before = bs.ToXML();
		Move slam = Aim(ONE, brawler, 1, 0);
		// The preview returns the future state and its mini events: the enemy's 100 becomes 80
		// there while staying 100 here, and running the same preview twice yields the same future.
		var guess = brawler.abilityOne.WhatWillHappen(slam, bs, null, sim.map);
		Assert.Equal(before, bs.ToXML());
		Assert.Equal(100f, enemyBrawler.health);
		Assert.Equal(80f, guess.Item1.battleUnits[enemyBrawler.unitId].health);
		Assert.Equal(20f, Damage(guess.Item2.Single(), enemyBrawler));
		Assert.Equal(guess.Item1.ToXML(), brawler.abilityOne.WhatWillHappen(slam, bs, null, sim.map).Item1.ToXML());
		// With (0, 0) in the tile list, the preview's mini event carries no tier-two adjustments.
		var fogged = brawler.abilityOne.WhatWillHappen(slam, bs, new List<HexCoordinates> { new HexCoordinates(0, 0) }, sim.map);
		Assert.Empty(fogged.Item2.Single().tierTwoAdjustments);
		Assert.Equal(before, bs.ToXML());

		// The channel's preview goes on with it, and a release previews the release.
		Put(spatula, 0, 2, WEST);
		Act(spatula, Aim(THREE, spatula, 0, 4));
		before = bs.ToXML();
		// Previewing the channel's own move from (0, 2) gives the release at gridZ 4, the warp's
		// target, again without touching the live state.
		var warp = spatula.abilityThree.WhatWillHappen(spatula.abilityThree.channelMove, bs, null, sim.map);
		Assert.Equal(4, warp.Item1.battleUnits[spatula.unitId].gridZ);
		Assert.Equal(before, bs.ToXML());
	}

	[Fact]
	public void AreasTakeTheirArcRangeAndLineOfSight()
	{
		Fight();
		var centre = new HexCoordinates(0, 0);
		// With an arc of 360, a fourth argument of 1 and a sixth of 1 give the 6 tiles round the
		// centre; 2 and 0 give 19, the centre plus rings of 6 and 12. An arc of 0 keeps only the
		// tile east, 120 keeps 3.
		Assert.Equal(6, AbilityUtility.GetAoeCoords(bs, centre, 360, 1, EAST, 1, 99, false).Count);
		Assert.Equal(19, AbilityUtility.GetAoeCoords(bs, centre, 360, 2, EAST, 0, 99, false).Count);
		Assert.Equal(new[] { new HexCoordinates(1, 0) }, AbilityUtility.GetAoeCoords(bs, centre, 0, 1, EAST, 1, 99, false));
		Assert.Equal(3, AbilityUtility.GetAoeCoords(bs, centre, 120, 1, EAST, 1, 99, false).Count);
		Put(enemyBrawler, 1, 0, WEST);
		// With the last argument true the unit at (1, 0) hides (2, 0) behind it; with false that
		// tile is included.
		Assert.DoesNotContain(new HexCoordinates(2, 0), AbilityUtility.GetAoeCoords(bs, centre, 0, 2, EAST, 1, 99, true));
		Assert.Contains(new HexCoordinates(2, 0), AbilityUtility.GetAoeCoords(bs, centre, 0, 2, EAST, 1, 99, false));
	}

	/// <summary>
	/// The acting unit's best order by the previews: the most damage to enemies less that to friends,
	/// or a warp toward the nearest enemy; an ability not used yet first. Null: nothing worth doing.
	/// </summary>
	Move Choose(BattleUnitSerializable unit, HashSet<AbilityUtility.AbilityEnum> used)
	{
		// Enemies are live units on other teams; with none left there is nothing to aim at.
		TeamUtility.TeamType team = bs.GetTeamFromUnit(unit);
		var enemies = bs.battleUnits.Values.Where(e => e.health > 0f && bs.GetTeamFromUnit(e) != team).ToList();
		if (enemies.Count == 0)
		{
			return null;
		}
		HexCoordinates here = BattleRules.Tile(unit);
		// Hex distance from a tile to the closest live enemy.
		Func<HexCoordinates, int> nearest = tile => enemies.Min(e => HexCoordinates.DistanceBetweenTwoCoordinates(tile, BattleRules.Tile(e)));
		Move best = null;
		float bestScore = 0f;
		// Only the first four abilities are tried, and only when their remaining cooldown is at
		// most 1.
		foreach (AbilityInstance ability in unit.Abilities().Take(4).Where(a => a.remainingCooldown <= 1))
		{
			bool warp = ability is EtherWarpAbility || ability is LuaAbility;
			// Warps, an EtherWarpAbility or a LuaAbility, aim at every free map tile; other
			// abilities aim at each live enemy's tile.
			var targets = warp ? sim.map.tiles.Keys.Where(t => AbilityInstance.Free(bs, sim.map, t)) : enemies.Select(e => BattleRules.Tile(e));
			// X * 100 + Z orders tiles by X then Z, as coordinates stay within 4 of 0 here: (-1,
			// 2) as -98 comes before (0, -3) as -3. With the strict comparison below the first of
			// equal scores wins, so the choice is repeatable.
			foreach (HexCoordinates target in targets.OrderBy(t => t.X * 100 + t.Z))
			{
				// Blink Strike is tried with four facings, other abilities with east only.
				foreach (DirectionUtility.sideHexagonDirections facing in ability is BlinkStrikeAbility ? new[] { EAST, WEST, NE, DirectionUtility.sideHexagonDirections.southWest } : new[] { EAST })
				{
					Move move = Aim((BattleUnitSerializable.UnitAction)ability.abilityPos, unit, target.X, target.Z, facing);
					float score;
					if (warp)
					{
						// A warp in range scores how much nearer to the closest enemy it lands,
						// plus 0.5: from 5 tiles away to 2 gives 3.5, an equally near tile 0.5,
						// one tile farther -0.5. Out of range it scores 0.
						score = HexCoordinates.DistanceBetweenTwoCoordinates(here, target) <= ability.maxRange ? nearest(here) - nearest(target) + 0.5f : 0f;
					}
					else
					{
						BattleSerializable future = ability.WhatWillHappen(move, bs, null, sim.map).Item1;
						// Health each unit would lose in the preview, counted down to 0 only,
						// added for enemies and subtracted for friends: an enemy falling from 80
						// to 60 and a friend from 100 to 90 give 20 - 10 = 10.
						score = bs.battleUnits.Values.Sum(u => (u.health - Math.Max(0f, future.battleUnits[u.unitId].health)) * (bs.GetTeamFromUnit(u) == team ? -1f : 1f));
					}
					// An ability not used yet adds 100 to a positive score, so an unused one at 15
					// (115) beats a used one at 35.
					score += score > 0f && !used.Contains(ability.id) ? 100f : 0f;
					// Starting from 0 with a strict comparison, no move scoring 0 or less is
					// chosen, and Choose then returns null.
					if (score > bestScore)
					{
						bestScore = score;
						best = move;
					}
				}
			}
		}
		return best;
	}

	[Fact]
	public void AHeadlessBattleWhereEveryJobUsesItsAbilitiesPlaysToAVictory()
	{
		// Drain is on, and the Brawlers start three tiles apart, facing each other.
		Fight(null, true);
		Put(brawler, -1, 0, EAST);
		Put(enemyBrawler, 2, 0, WEST);
		var used = new HashSet<AbilityUtility.AbilityEnum>();
		// An ability counts as used when the activated unit has a premove for it and its entry in
		// turns holds at least one mini event.
		sim.TurnActivated += activation =>
		{
			AbilityInstance ability = activation.premove == null ? null : bs.battleUnits[activation.unitId].GetAbilityForAction(activation.premove.action);
			if (ability != null && turns[activation.unitId].Count > 0)
			{
				used.Add(ability.id);
			}
		};
		// chosen holds the turnCounter of the last turn given an order, so each turn gets at most
		// one call to Choose however many ticks it lasts; the loop ends at the EXIT phase.
		for (int i = 0, chosen = 0; bs.levelPhase != BattleSerializable.LevelPhaseType.EXIT; i++)
		{
			Assert.True(i < 200000, "the battle got stuck");
			BattleUnitSerializable acting = sim.ActiveUnit;
			// Orders are chosen only for a live active unit with no premove and no channel, before
			// the VICTORY_FINAL phase.
			if (acting != null && acting.health > 0f && acting.premove == null && acting.currentlyChanneledAbility() == null
				&& bs.levelPhase < BattleSerializable.LevelPhaseType.VICTORY_FINAL && chosen != bs.turnCounter)
			{
				chosen = bs.turnCounter;
				Move move = Choose(acting, used);
				if (move != null)
				{
					Assert.True(sim.AddToMoveQueue(acting.unitId, move, false));
				}
			}
			sim.Tick(20f);
		}
		// Exactly one team is left not dead.
		Assert.Single(bs.battleTeams, team => !team.teamDead());
		// Every listed ability, both Etherwarps included, must have been used at least once; the
		// message names the missing one and all that were used.
		foreach (AbilityUtility.AbilityEnum ability in new[] { AbilityUtility.AbilityEnum.Slam, AbilityUtility.AbilityEnum.HeavyShot, AbilityUtility.AbilityEnum.BlinkStrike,
			AbilityUtility.AbilityEnum.CinderHandPinch, AbilityUtility.AbilityEnum.CinderHandFire, AbilityUtility.AbilityEnum.PrismRay,
			AbilityUtility.AbilityEnum.EtherWarp, AbilityUtility.AbilityEnum.LuaCasting_Etherwarp })
		{
			Assert.True(used.Contains(ability), ability + " unused; used " + string.Join(",", used));
		}
	}
}
