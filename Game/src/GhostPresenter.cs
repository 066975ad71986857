using System;
using System.Collections.Generic;
using UnityEngine;

// The persistent picture of the battle's ghosts: each one a silhouette standing on a
// simulation unit's tile once its death has been shown, and a step marker for a ghost's
// planned premove.
public class GhostPresenter {
	/// <summary>
	/// Hover height and bob size given to every new ghost's GhostManager.
	/// </summary>
	const float HOVER = 0.5f;
	const float BOB = 0.12f;

	static readonly Color GHOST_COLOR = new Color(0.65f, 0.9f, 1f, 1f);
	static readonly Color STEP_COLOR = new Color(0.7f, 0.92f, 1f, 0.9f);

	readonly Dictionary<int, GhostManager> ghosts = new Dictionary<int, GhostManager>();
	readonly Dictionary<int, GameObject> steps = new Dictionary<int, GameObject>();
	/// <summary>
	/// A ghost is drawn only for units in this set; it lasts until ForgetDeaths.
	/// </summary>
	readonly HashSet<int> deathsShown = new HashSet<int>();
	GameObject container;

	// Marks this unit's death as shown.
	public void DeathShown(int unitId) {
		deathsShown.Add(unitId);
	}

	public bool WasDeathShown(int unitId) {
		return deathsShown.Contains(unitId);
	}

	public void ForgetDeaths() {
		deathsShown.Clear();
	}

	// Whether the player sees a ghost. Without a player controller there's nothing to
	// hide from.
	public static bool SeenByPlayer(BattleSerializable bs, BattleUnitSerializable ghost) {
		PlayerController player = PlayerController._instance;
		if (player == null)
			return true;
		// With a controller but no bum, no ghost counts as seen.
		return player.bum != null && BattleVision.SeesGhost(bs, player.myTeam, ghost);
	}

	// Syncs the silhouettes with the shown ghosts.
	public void Refresh(BattleManager bm) {
		BattleSerializable battleData = bm.battleData;
		if (battleData == null || battleData.battleUnits == null)
			return;
		GreyBodies(bm, battleData);
		// -1 is used when no player controller exists, so no aura counts as selected.
		int activeUnitId = PlayerController._instance != null ? PlayerController._instance.currentUnitId : -1;

		// Drop silhouettes whose ghost is no longer shown.
		List<int> stale = new List<int>();
		foreach (KeyValuePair<int, GhostManager> kvp in ghosts) {
			BattleUnitSerializable unitData;
			// A silhouette destroyed elsewhere (Unity null) is dropped too and recreated below if
			// still shown.
			if (kvp.Value == null || !battleData.battleUnits.TryGetValue(kvp.Key, out unitData) || !Shows(battleData, unitData))
				stale.Add(kvp.Key);
		}
		foreach (int unitId in stale)
			Remove(unitId);

		foreach (BattleUnitSerializable unit in battleData.battleUnits.Values) {
			if (!Shows(battleData, unit))
				continue;
			HexCoordinates tile = HexGrid._instance.GetHighestTile(new HexCoordinates(unit.gridX, unit.gridZ));
			// Units on a tile missing from the grid get no silhouette this refresh.
			if (tile == null)
				continue;
			GhostManager manager;
			if (!ghosts.TryGetValue(unit.unitId, out manager))
				manager = Create(bm, unit, tile);
			manager.battleEntity = unit;			// may be a fresh snapshot's object
			manager.gridPosition = tile;
			manager.hexDirection = unit.hexDirection;
			GhostAura aura = manager.GetComponent<GhostAura>();
			if (aura != null) {
				aura.selected = unit.unitId == activeUnitId;
				GameObject body;
				aura.body = bm.battleUnits.TryGetValue(unit.unitId, out body) && body != null ? body.transform : null;
			}
		}
	}

	// Marks the bodies of units whose death has been shown and whose health is gone.
	void GreyBodies(BattleManager bm, BattleSerializable bs) {
		foreach (int unitId in deathsShown) {
			BattleUnitSerializable unitData;
			GameObject body;
			// CorpseLook is added once; the check stops a second component on later refreshes.
			if (bs.battleUnits.TryGetValue(unitId, out unitData) && unitData.health <= 0
					&& bm.battleUnits.TryGetValue(unitId, out body) && body != null
					&& body.GetComponent<CorpseLook>() == null)
				body.AddComponent<CorpseLook>();
		}
	}

	bool Shows(BattleSerializable bs, BattleUnitSerializable unit) {
		return deathsShown.Contains(unit.unitId) && bs.IsGhost(unit) && SeenByPlayer(bs, unit);
	}

	GhostManager Create(BattleManager bm, BattleUnitSerializable unit, HexCoordinates tile) {
		if (container == null)
			container = new GameObject("Ghosts");
		GameObject go = GameObject.Instantiate(bm.ghostPrefab,
			HexCoordinates.ToWorldPosition(tile), Quaternion.identity, container.transform);
		go.name = "ghost " + unit.unitId;
		GhostManager manager = go.GetComponent<GhostManager>();
		manager.battleEntity = unit;
		manager.gridPosition = tile;
		manager.hexDirection = unit.hexDirection;
		manager.glide = true;
		manager.hover = HOVER;
		manager.bob = BOB;
		manager.look = GhostManager.Look.Dead;
		manager.color = GHOST_COLOR;
		manager.Start();
		GhostAura.Add(go, GHOST_COLOR);
		manager.FreezeAnimation(AnimationType. STAND_UP.ToString(), 1f);
		// Start at the unit's body when it has one.
		GameObject unitGo;
		// Starting at the body lets the gliding ghost move from the corpse to its tile.
		if (bm.battleUnits.TryGetValue(unit.unitId, out unitGo) && unitGo != null)
			go.transform.position = unitGo.transform.position;
		ghosts[unit.unitId] = manager;
		return manager;
	}

	void Remove(int unitId) {
		GhostManager manager;
		if (ghosts.TryGetValue(unitId, out manager) && manager != null)
			GameObject.Destroy(manager.gameObject);
		// The entry is removed even when the object is already gone, and the step goes with it.
		ghosts.Remove(unitId);
		HideStep(unitId);
	}

	// Shows a ghost unit's planned premove step, when the player can see it.
	public void ShowStep(BattleManager bm, BattleUnitSerializable unit) {
		// Any old marker is cleared first, so a step that no longer qualifies simply vanishes.
		HideStep(unit.unitId);
		BattleSerializable bs = bm.battleData;
		var to = new HexCoordinates(unit.gridX, unit.gridZ);
		GameObject premove = GameObject.Find("TileVisuals/Premove");
		if (!bs.IsGhost(unit) || !bs.IsGhostStep(to, unit.premove)
				|| !SeenByPlayer(bs, unit) || premove == null)
			return;
		// One marker per unit, from the tile GhostStepFrom gives to the unit's current tile.
		steps[unit.unitId] = PathDots.Create(premove.transform, "ghost step " + unit.unitId,
			to, unit.premove.GhostStepFrom(to), STEP_COLOR).gameObject;
	}

	public void HideStep(int unitId) {
		GameObject step;
		if (steps.TryGetValue(unitId, out step) && step != null)
			GameObject.Destroy(step);
		steps.Remove(unitId);
	}
}
