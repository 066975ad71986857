/*
 * Draws the aiming and premove previews for the ability being used and routes its animation hooks
 * to a per-ability presenter. For picks a presenter from the script's `view` string or the
 * ability's enum, and each AbilityViewExtensions call resolves it again.
 * RefreshAttackOrPremovePreview simulates the move with WhatWillHappen, then draws tile
 * highlights, a path arrow and a ghost of the caster at its simulated end tile. The drawn objects
 * are kept in a static PreviewState per caster and slot, which the wipe methods clear.
 * CursorManagerUpdate redraws the aimed preview only when the cursor tile or facing changes, and
 * RefreshAttackPreviewIfOutdated redraws it when a fresh simulation's Outcome text differs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;

// State and polish shown in the world as an ability is aimed and cast: the ghost body,
// the attack / premove tile highlights and the move arrow. An ability whose script sets
// `view` names a presenter that changes how any of those three are drawn.
public class AbilityPresenter {
	// How either preview scene is drawn.
	public static readonly Color arrowColor = new Color(0.2f, 0.62f, 1f, 0.95f);
	/// <summary>
	/// Same hue as arrowColor at half the alpha, so a premove arrow reads as fainter than an aimed
	/// one.
	/// </summary>
	public static readonly Color premoveArrowColor = new Color(0.2f, 0.62f, 1f, 0.5f);

	// The preview objects of one ability and what they show.
	public class PreviewState {
		public GameObject ghostUnit;
		public GameObject premoveGhostUnit;
		public TileHighlights tiles;			// aimed
		public TileHighlights premoveTiles;		// premove
		public PathArrow arrow;
		public PathArrow premoveArrow;
		// What the cursor last pointed at, so CursorManagerUpdate redraws only on change.
		public HexCoordinates lastHighlightedTile;
		public DirectionUtility.sideHexagonDirections? lastHexSideFacing;
		// What the aimed preview currently shows, as text (see Outcome); null when nothing
		// is aimed. RefreshAttackPreviewIfOutdated compares it against a fresh guess.
		public string attackOutcome;
	}

	// Preview state per caster and ability slot.
	static readonly Dictionary<int, PreviewState> previewStates = new Dictionary<int, PreviewState>();

	/// <summary>
	/// Returned by For whenever no name resolves; its hooks and RefreshAttackPreviewInternal do
	/// nothing.
	/// </summary>
	static readonly AbilityPresenter defaultPresenter = new AbilityPresenter();

	/// <summary>
	/// Lookup ignores case, so a script `view` of "HeavyShot" or "HEAVYSHOT" finds the same
	/// instance; every ability naming a presenter shares that one object.
	/// </summary>
	static readonly Dictionary<string, AbilityPresenter> presentersByName =
		new Dictionary<string, AbilityPresenter>(StringComparer.OrdinalIgnoreCase) {
			{ "default", defaultPresenter },
			{ "slam", new SlamPresenter() },
			{ "heavyShot", new HeavyShotPresenter() },
			{ "blinkStrike", new BlinkStrikePresenter() },
			{ "prismRay", new PrismRayPresenter() },
			{ "etherWarp", new EtherWarpPresenter() },

			// One per animation a channelled cast can play.
			{ "channelled ATTACK1", new ChannelledCastPresenter(AnimationType. ATTACK1) },
			{ "channelled ATTACK2", new ChannelledCastPresenter(AnimationType. ATTACK2) },
			{ "channelled ATTACK3", new ChannelledCastPresenter(AnimationType. ATTACK3) },
			{ "channelled ATTACK4", new ChannelledCastPresenter(AnimationType. ATTACK4) },
			{ "channelled CAST1", new ChannelledCastPresenter(AnimationType. CAST1) },
			{ "channelled CAST2", new ChannelledCastPresenter(AnimationType. CAST2) },
			{ "channelled CAST3", new ChannelledCastPresenter(AnimationType. CAST3) },
			{ "channelled CAST4", new ChannelledCastPresenter(AnimationType. CAST4) },
		};

	/// <summary>
	/// Fallback names for abilities without a script `view`; several enums can share one presenter,
	/// as CinderHandFire and CinderHandPinch both map to "heavyShot".
	/// </summary>
	static readonly Dictionary<AbilityUtility.AbilityEnum, string> presenterNames =
		new Dictionary<AbilityUtility.AbilityEnum, string>() {
			{ AbilityUtility.AbilityEnum.Slam, "slam" },
			{ AbilityUtility.AbilityEnum.HeavyShot, "heavyShot" },
			{ AbilityUtility.AbilityEnum.BlinkStrike, "blinkStrike" },
			{ AbilityUtility.AbilityEnum.CinderHandFire, "heavyShot" },
			{ AbilityUtility.AbilityEnum.CinderHandPinch, "heavyShot" },
			{ AbilityUtility.AbilityEnum.PrismRay, "prismRay" },
			{ AbilityUtility.AbilityEnum.EtherWarp, "channelled CAST2" },
			{ AbilityUtility.AbilityEnum.LuaCasting_Etherwarp, "etherWarp" },
		};

	// The presenter an ability uses: its script's `view` value wins, else the presenter
	// listed for its enum, else the default.
	public static AbilityPresenter For(AbilityInstance ai) {
		// Resolution order: a string `view` from the script, then the enum table, then the
		// default; a name found in neither dictionary also ends at the default.
		string name = null;
		ILuaScripted scripted = ai as ILuaScripted;
		if (scripted != null && scripted.Script != null) {
			DynValue data = scripted.Script.Data("view");
			// A `view` of any other Lua type, such as a number or nil, is ignored and the enum
			// table is tried.
			if (data.Type == DataType. String) name = data.String;
		}
		if (name == null && !presenterNames.TryGetValue(ai.id, out name))
			return defaultPresenter;
		AbilityPresenter presenter;
		return presentersByName.TryGetValue(name, out presenter) ? presenter : defaultPresenter;
	}

	public static PreviewState StateOf(AbilityInstance ai) {
		// Packs caster and slot into one key, e.g. unit 3, slot 2 gives 3*16+2 = 50; keys stay
		// distinct only while abilityPos is between 0 and 15.
		int key = ai.parent.unitId * 16 + ai.abilityPos;
		PreviewState state;
		// States are created lazily on first request, so every caller gets a non-null
		// PreviewState.
		if (!previewStates.TryGetValue(key, out state)) {
			state = new PreviewState();
			previewStates[key] = state;
		}
		return state;
	}

	// A new battle reuses ability ids; carried-over previews would be stale.
	public static void ForgetAllPreviews() {
		previewStates.Clear();
	}

	public virtual void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum) {}

	// The tiles the ability strikes as aimed, from its script's aimTiles; null when it
	// has none.
	public virtual List<HexCoordinates> AimTiles(AbilityInstance ai, BattleSerializable bs) {
		return ScriptedAimTiles(ai, bs);
	}

	/// <summary>
	/// Returns null when the ability is not scripted, has no script, or the script defines no
	/// aimTiles.
	/// </summary>
	protected static List<HexCoordinates> ScriptedAimTiles(AbilityInstance ai, BattleSerializable bs) {
		ILuaScripted scripted = ai as ILuaScripted;
		if (scripted == null || scripted.Script == null || !scripted.Script.Has("aimTiles"))
			return null;
		BattleLua summary = new BattleLua(scripted.Script.Lua, bs);
		// The Lua call runs inside the host's containment scope, which the using block closes even
		// if the call throws.
		using (LuaHost.Containment guard = scripted.Script.Lua.Contain()) {
			DynValue result = scripted.Script.Call("aimTiles",
				UserData.Create(new AbilityLua(summary, ai)), UserData.Create(summary));
			// Any non-table return from aimTiles counts as no tiles.
			return result.Type == DataType. Table ? LuaApi.HexList(result.Table) : null;
		}
	}

	/// <summary>
	/// NextGuyAnimate and PostNextGuyAnimate are no-op hooks; AdjustmentPresenter calls them for
	/// next-turn and post-next-turn adjustments.
	/// </summary>
	public virtual void NextGuyAnimate(AbilityInstance ai, EntityManager em) {}

	public virtual void PostNextGuyAnimate(AbilityInstance ai, EntityManager em) {}

	// Redraws the aim (move != null) or premove previews. Called from the cursor manager
	// as the aim moves.
	public void RefreshAttackOrPremovePreview(AbilityInstance ai, Move move, bool premove, BattleSerializable bs,
			Tuple<BattleSerializable, List<MiniEvent>> whatWillHappenTuple = null) {
		// Each mode is wiped before anything else, so even when the phase check below returns
		// early, the old preview of that mode is gone.
		PreviewState state = StateOf(ai);
		if (premove)
			WipePremovePreview(ai);
		else
			WipeAttackPreview(ai);

		// No targeting while events play or when the battle is over (ignore targeting)
		if (bs.levelPhase == BattleSerializable.LevelPhaseType.PLAY_EVENTS || bs.levelPhase == BattleSerializable.LevelPhaseType. BATTLE_OVER) return;

		// RefreshAttackPreviewIfOutdated passes its own simulation result here so the move is not
		// simulated twice.
		if (whatWillHappenTuple == null)
			whatWillHappenTuple = ai.WhatWillHappen(move, bs, PreviewVisibleTiles());
		List<MiniEvent> whatWillHappen = whatWillHappenTuple.Item2;
		BattleSerializable future = whatWillHappenTuple.Item1;
		// Only the aimed preview records its outcome text; premove previews are never compared.
		if (!premove) state.attackOutcome = Outcome(ai, whatWillHappenTuple);

		// Show cast tiles
		Transform parentHolder = GameObject.Find("TileVisuals/CastTiles").transform;
		// Premove highlights are drawn at half alpha, aimed ones at full.
		float alphaMult = premove ? 0.5f : 1f;

		TileHighlights tiles = TileHighlights.Create(parentHolder, premove ? "premove tiles" : "aimed tiles");
		// Events are walked from last to first, the same order Outcome uses, so the text describes
		// what is drawn.
		for (int e = whatWillHappen.Count - 1; e >= 0; --e) {
			MiniEvent miniEvent = whatWillHappen[e];
			foreach (var kvp in miniEvent.tierOneAdjustments)
				AdjustmentPresenter.AddTileHighlights(kvp.Value, tiles, false, alphaMult);
			foreach (var kvp in miniEvent.tierTwoAdjustments)
				foreach (TierTwoAdjustment adjustment in kvp.Value)
					AdjustmentPresenter.AddTileHighlights(adjustment, tiles, false, alphaMult);
		}
		tiles.Rebuild();

		// Draw the arrow along the unit's path.
		BattleUnitSerializable aiUnit = future.battleUnits[ai.parent.unitId];
		HexCoordinates aiEnd = new HexCoordinates(aiUnit.gridX, aiUnit.gridZ);
		List<HexCoordinates> path = PathArrow.MovePath(ai.parent.entityId,
			new HexCoordinates(ai.parent.gridX, ai.parent.gridZ), aiEnd, whatWillHappen);
		// With no path from MovePath no arrow is created, and the state field is set to null.
		PathArrow arrow = path == null ? null : PathArrow.Create(parentHolder,
			premove ? "premove arrow" : "aimed arrow",
			path, premove ? premoveArrowColor : arrowColor, premove ? 0.5f : 1.1f);
		if (premove) {
			state.premoveTiles = tiles;
			state.premoveArrow = arrow;
		} else {
			state.tiles = tiles;
			state.arrow = arrow;
		}

		// Show a silhouette of the incoming self
		GameObject previewedUnit = null;
		// Both ghosts are parented under TileVisuals/Premove at the caster's simulated end tile.
		Transform entityPreviews = GameObject.Find("TileVisuals/Premove").transform;
		if (premove) {
			previewedUnit = state.premoveGhostUnit = GameObject.Instantiate(BattleManager._instance.ghostPrefab,
				HexCoordinates.ToWorldPosition(aiEnd),
				Quaternion.identity,
				entityPreviews);
			previewedUnit.name = "premove ghost";
		} else {
			previewedUnit = state.ghostUnit = GameObject.Instantiate(BattleManager._instance.ghostPrefab,
				HexCoordinates.ToWorldPosition(aiEnd),
				Quaternion.identity,
				entityPreviews);
			previewedUnit.name = "refreshAttackPreview ghost";
		}

		// The ghost shows the caster as planned, in its team's colour.
		GhostManager body = previewedUnit.GetComponent<GhostManager>();
		body.battleEntity = aiUnit;
		body.gridPosition = HexGrid._instance.GetHighestTile(aiEnd);
		body.look = GhostManager.Look.Plan;
		body.color = TeamsMeta.instance.teamMap[bs.GetTeamFromUnit(ai.parent)].color;
		// Premove ghosts get a plan strength of 0.7, aimed ones 1.
		body.planStrength = premove ? 0.7f : 1f;
		body.Start();
		string lastAnimation = aiUnit.lastAnimation.ToString();
		// For attack and cast animations the ghost is frozen on the clip whose name adds "END",
		// e.g. ATTACK2 becomes "ATTACK2END"; any other animation is frozen on its own name.
		if (aiUnit.lastAnimation == AnimationType. ATTACK1 || aiUnit.lastAnimation == AnimationType. ATTACK2 ||
				aiUnit.lastAnimation == AnimationType. ATTACK3 || aiUnit.lastAnimation == AnimationType. ATTACK4 ||
				aiUnit.lastAnimation == AnimationType. CAST1 || aiUnit.lastAnimation == AnimationType. CAST2 ||
				aiUnit.lastAnimation == AnimationType. CAST3 || aiUnit.lastAnimation == AnimationType. CAST4)
			lastAnimation += "END";
		body.FreezeAnimation(lastAnimation, 1f);
		// Only the aimed ghost is shrunk to zero scale; the premove ghost keeps its prefab scale.
		if (!premove)
			state.ghostUnit.transform.localScale = new Vector3(0, 0, 0);

		// Subclasses get their hook after the ghost is posed, so an override such as
		// HeavyShotPresenter's can replace that pose; a null move passes a null direction.
		RefreshAttackPreviewInternal(ai, move == null ? null : move.moveDirection, whatWillHappen, future, body);
	}

	// What the aimed preview would show, as text: each tile's targeted on, and the
	// caster's end tile, facing and animation. RefreshAttackOrPremovePreview's string.
	static string Outcome(AbilityInstance ai, Tuple<BattleSerializable, List<MiniEvent>> whatWillHappen) {
		// Produces "entityId typeName: indicatorType tiles...|" for each adjustment, then "ghost
		// x,z facing animation" for the caster's simulated end state.
		StringBuilder line = new StringBuilder();
		List<MiniEvent> events = whatWillHappen.Item2;
		for (int e = events.Count - 1; e >= 0; --e) {
			foreach (var kvp in events[e].tierOneAdjustments)
				AppendTiles(line, kvp.Key, kvp.Value);
			foreach (var kvp in events[e].tierTwoAdjustments)
				foreach (TierTwoAdjustment adjustment in kvp.Value)
					AppendTiles(line, kvp.Key, adjustment);
		}
		BattleUnitSerializable ghost = whatWillHappen.Item1.battleUnits[ai.parent.unitId];
		line.Append("ghost ").Append(ghost.gridX).Append(',').Append(ghost.gridZ)
			.Append(' ').Append(ghost.hexDirection).Append(' ').Append(ghost.lastAnimation);
		return line.ToString();
	}

	static void AppendTiles(StringBuilder outcome, int entityId, Adjustment adjustment) {
		outcome.Append(entityId).Append(' ').Append(adjustment.GetType().Name).Append(':');
		foreach (var kvp in adjustment.castTiles) {
			outcome.Append(' ').Append(kvp.Key);
			foreach (HexCoordinates tile in kvp.Value)
				outcome.Append(' ').Append(tile);
		}
		outcome.Append('|');
	}

	// Redraws the aimed preview when a fresh guess no longer matches what it shows.
	public void RefreshAttackPreviewIfOutdated(AbilityInstance ai, Move move, BattleSerializable bs) {
		// Nothing is redrawn unless an aimed preview exists, the move has a direction, and events
		// are not playing or finished.
		PreviewState state = StateOf(ai);
		if (state.attackOutcome == null || move.moveDirection == null
				|| bs.levelPhase == BattleSerializable.LevelPhaseType. PLAY_EVENTS
				|| bs.levelPhase == BattleSerializable.LevelPhaseType. BATTLE_OVER)
			return;
		Tuple<BattleSerializable, List<MiniEvent>> whatWillHappen =
			ai.WhatWillHappen(move, bs, PreviewVisibleTiles());
		// Any difference in highlighted tiles, adjustment types or the ghost's tile, facing or
		// animation triggers a full redraw, reusing this simulation.
		if (Outcome(ai, whatWillHappen) != state.attackOutcome)
			RefreshAttackOrPremovePreview(ai, move, false, bs, whatWillHappen);
	}

	/// <summary>
	/// Simulations get the player's visible tiles only when fog of war is on and a player
	/// controller exists; otherwise null is passed.
	/// </summary>
	static ICollection<HexCoordinates> PreviewVisibleTiles() {
		return MasterSettings.instance.gameSettings.fogOfWar && PlayerController._instance != null
			? PlayerController._instance.visibleTiles
			: (ICollection<HexCoordinates>) null;
	}

	protected virtual void RefreshAttackPreviewInternal(AbilityInstance ai, MoveDirection moveDirection,
		List<MiniEvent> whatWillHappen, BattleSerializable bs, GhostManager ghost) {}

	/// <summary>
	/// Clearing the last tile and facing makes the next CursorManagerUpdate see a change and
	/// redraw.
	/// </summary>
	public void DetachFromCursorManager(AbilityInstance ai) {
		WipeAttackPreview(ai);
		PreviewState state = StateOf(ai);
		state.lastHexSideFacing = null;
		state.lastHighlightedTile = null;
	}

	/// <summary>
	/// A no-op kept so every attach and detach call goes through the presenter.
	/// </summary>
	public void AttachToCursorManager(AbilityInstance ai) {}

	public void WipePremovePreview(AbilityInstance ai) {
		PreviewState state = StateOf(ai);
		if (state.premoveGhostUnit != null) {
			GameObject.Destroy(state.premoveGhostUnit);
			state.premoveGhostUnit = null;
		}
		DestroyLayer(state.premoveTiles);
		DestroyLayer(state.premoveArrow);
		state.premoveTiles = null;
		state.premoveArrow = null;
	}

	public void WipeAttackPreview(AbilityInstance ai) {
		PreviewState state = StateOf(ai);
		if (state.ghostUnit != null) {
			GameObject.Destroy(state.ghostUnit);
			state.ghostUnit = null;
		}
		DestroyLayer(state.tiles);
		DestroyLayer(state.arrow);
		state.tiles = null;
		state.arrow = null;
		state.attackOutcome = null;
	}

	// DestroyImmediate so the old layer is gone before a new one is drawn in the same frame.
	static void DestroyLayer(Component layer) {
		if (layer != null)
			UnityEngine.Object.DestroyImmediate(layer.gameObject);
	}

	public void CursorManagerUpdate(AbilityInstance ai) {
		PreviewState state = StateOf(ai);
		HexCoordinates originPos = new HexCoordinates(ai.parent.gridX, ai.parent.gridZ);

		CursorManager cursor = CursorManager._instance;
		// Redraw cue for FREE_SIDE abilities: the cursor is on a diagonal from the caster and its
		// side facing has changed.
		bool cursorTargetableAndArrowChanged =
			DirectionUtility.areHexagonsDiagonal(cursor.hexCoordinatePosition, originPos) != null &&
			(ai.am.faceType == AbilityMeta.abilityFacingType. FREE_SIDE && cursor.hexSideFacing != state.lastHexSideFacing);
		// FIXED_OUTWARD abilities redraw whenever the facing changes, wherever the cursor is.
		bool ownPositionAndArrowChanged = (ai.am.faceType == AbilityMeta.abilityFacingType. FIXED_OUTWARD &&
			cursor.hexSideFacing != state.lastHexSideFacing);
		// Any of the three cues is enough, but nothing is drawn without a current move to hold the
		// direction.
		if ((!cursor.hexCoordinatePosition.Equals(state.lastHighlightedTile) ||
				cursorTargetableAndArrowChanged || ownPositionAndArrowChanged) && cursor.currentMove != null) {
			// The direction is the cursor's offset from the caster, e.g. caster (2,3) and cursor
			// (4,2) give (2,-1), narrowed to sbyte.
			MoveDirection useDir = new MoveDirection((sbyte) (cursor.hexCoordinatePosition.x - originPos.x),
				(sbyte) (cursor.hexCoordinatePosition.z - originPos.z), cursor.hexSideFacing);
			cursor.currentMove.moveDirection = useDir;
			RefreshAttackOrPremovePreview(ai, cursor.currentMove, false, BattleManager._instance.battleData);
		}

		// The cursor's tile and facing are recorded on every call, even when no redraw happened,
		// so changes are measured from the last frame.
		state.lastHighlightedTile = cursor.hexCoordinatePosition;
		state.lastHexSideFacing = cursor.hexSideFacing;
	}
}

/// <summary>
/// Each extension resolves the presenter again through For, so a changed script `view` takes effect
/// on the next call.
/// </summary>
public static class AbilityViewExtensions {
	public static void UnitAnimateOverride(this AbilityInstance ai, BattleUnitManager bum) {
		AbilityPresenter.For(ai).UnitAnimateOverride(ai, bum);
	}

	public static void NextGuyAnimate(this AbilityInstance ai, EntityManager em) {
		AbilityPresenter.For(ai).NextGuyAnimate(ai, em);
	}

	public static void PostNextGuyAnimate(this AbilityInstance ai, EntityManager em) {
		AbilityPresenter.For(ai).PostNextGuyAnimate(ai, em);
	}

	/// <summary>
	/// No simulation result is passed here, so the presenter runs WhatWillHappen itself.
	/// </summary>
	public static void RefreshAttackOrPremovePreview(this AbilityInstance ai, Move move, bool premove, BattleSerializable bs) {
		AbilityPresenter.For(ai).RefreshAttackOrPremovePreview(ai, move, premove, bs);
	}

	public static void WipeAttackPreview(this AbilityInstance ai) {
		AbilityPresenter.For(ai).WipeAttackPreview(ai);
	}

	public static void WipePremovePreview(this AbilityInstance ai) {
		AbilityPresenter.For(ai).WipePremovePreview(ai);
	}

	public static void DetachFromCursorManager(this AbilityInstance ai) {
		AbilityPresenter.For(ai).DetachFromCursorManager(ai);
	}

	public static void AttachToCursorManager(this AbilityInstance ai) {
		AbilityPresenter.For(ai).AttachToCursorManager(ai);
	}

	public static void CursorManagerUpdate(this AbilityInstance ai) {
		AbilityPresenter.For(ai).CursorManagerUpdate(ai);
	}

	public static void RefreshAttackPreviewIfOutdated(this AbilityInstance ai, Move move, BattleSerializable bs) {
		AbilityPresenter.For(ai).RefreshAttackPreviewIfOutdated(ai, move, bs);
	}
}
