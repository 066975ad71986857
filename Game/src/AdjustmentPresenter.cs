using System.Collections.Generic;
using UnityEngine;

// The parts of an Adjustment the player sees: what it does and where.
public static class AdjustmentPresenter {
	// The tile types an adjustment's effect tables can colour.
	static readonly TileIndicatorUtility.tileIndicatorType[] coloured = {
		TileIndicatorUtility.tileIndicatorType. DAMAGE,
		TileIndicatorUtility.tileIndicatorType. PROJECTILE,
		TileIndicatorUtility.tileIndicatorType. TURNING,
		TileIndicatorUtility.tileIndicatorType. LAUNCH,
		TileIndicatorUtility.tileIndicatorType. MOVEMENT
	};

	/// <summary>
	/// Types the adjustment has no entry for are skipped; alpha is scaled while the colour stays,
	/// e.g. 0.8 alpha with multiplier 0.5 gives 0.4.
	/// </summary>
	static void AddTiles(TileHighlights highlights, Adjustment adjustment, TileIndicatorUtility.tileIndicatorType type,
			Color refColor, float alphaMultiplier) {
		List<HexCoordinates> coords;
		if (adjustment.castTiles.TryGetValue(type, out coords)) {
			Color useColor = new Color(refColor.r, refColor.g, refColor.b, refColor.a * alphaMultiplier);
			foreach (HexCoordinates pos in coords) {
				// Highlight only tiles that exist on the grid.
				if (HexGrid._instance.GetHighestTile(pos) != null)
					highlights.Add(pos, useColor);
			}
		}
	}

	// Adds this adjustment's tile highlights to a collage, each type in the current
	// TileLook's preview or execute colour. alphaMultiplier lets a preview draw them fainter.
	public static void AddTileHighlights(this Adjustment adjustment, TileHighlights highlights, bool execute,
			float alphaMultiplier = 1f) {
		// Only the types in `coloured` are drawn; other castTiles entries never get a highlight.
		TileLook look = TileLook.Current;
		foreach (TileIndicatorUtility.tileIndicatorType type in coloured)
			AddTiles(highlights, adjustment, type,
				execute ? look.Execute(type) : look.Preview(type), alphaMultiplier);
	}

	public static void PostAdjustmentAnimate(this Adjustment adjustment, EntityManager em) {
		NextTurnAdjustment nextTurnAdjustment = adjustment as NextTurnAdjustment;
		if (nextTurnAdjustment != null) {
			// Assumes the parent of a next-turn adjustment is always a unit; the cast fails
			// otherwise.
			BattleUnitSerializable user = (BattleUnitSerializable) adjustment.parent;
			AbilityInstance abilityUsing = user.GetAbilityForAction(nextTurnAdjustment.abilitySpot);
			abilityUsing.NextGuyAnimate(em);
		} else {
			PostNextTurnAdjustment postNextTurnAdjustment = adjustment as PostNextTurnAdjustment;
			if (postNextTurnAdjustment != null) {
				BattleUnitSerializable user = (BattleUnitSerializable) adjustment.parent;
				AbilityInstance abilityUsing = user.GetAbilityForAction(postNextTurnAdjustment.abilitySpot);
				abilityUsing.PostNextGuyAnimate(em);
			}
		}
	}
}
