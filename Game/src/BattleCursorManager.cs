/*
 * Draws the battle cursor so that it reflects both the hovered tile and its position relative to
 * the active unit. Update copies the unit's grid position into origin before the base raycast
 * runs, and the base then calls DefaultCursorBehavior. That method picks one of three cursor
 * shapes: a facing triangle, a half hex for hexes diagonal to the unit, or a whole hex. It also
 * stores in fromCharacterToCursor the direction from the unit to the cursor.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleCursorManager : CursorManager {
	public HexCoordinates origin;
	private PlayerController pc;
	private BattleUnitManager showChanneledUnit;
	public DirectionUtility.sideHexagonDirections fromCharacterToCursor; /// For AI to know whether to execute a move/attack
	// Use this for initialization
	public override void Start () {
		base.Start();
		pc = GameObject.Find("PlayerController").GetComponent<PlayerController>();
	}
	
	// Update is called once per frame
	public override void Update () {
		if (pc.bum != null) {
			// This must happen before base.Update, because the DefaultCursorBehavior called from
			// there reads origin.
			origin = pc.bum.gridPosition;
		}

		base.Update();
	}

	protected override void DefaultCursorBehavior() {
		base.DefaultCursorBehavior();

		var overlayingHex = DirectionUtility.areHexagonsDiagonal(origin, hexCoordinatePosition);
		fromCharacterToCursor = DirectionUtility.GetDirectionBetweenTwoVectors(HexCoordinates.ToWorldPosition(origin), HexCoordinates.ToWorldPosition(hexCoordinatePosition));

		// This is the direction from the hovered tile's centre to the ray hit point, which
		// TurnTriangle uses to rotate the cone.
		hexSideFacing = DirectionUtility.GetDirectionBetweenTwoVectors( HexCoordinates.ToWorldPosition(hexCoordinatePosition), hit.point);
		
		// The triangle is shown in three cases: the unit is absent from the turn order during the
		// ATTACK phase, the cursor is over the unit's own tile, or the current ability has facing
		// type NONE.
		if (pc.bum != null && !BattleManager._instance.battleData.unitTurnOrder.Contains(pc.bum.battleUnit.unitId) && BattleManager._instance.battleData.levelPhase == BattleSerializable.LevelPhaseType.ATTACK
		    || origin.Equals(HexGrid._instance.GetHighestTile(hexCoordinatePosition))
		    || (pc.GetCurrentAbility() != null && pc.GetCurrentAbility().am.faceType==AbilityMeta.abilityFacingType.NONE)){
			TurnTriangle();
			return;
		}

		/// For the hexes diagonal from the character
		if (overlayingHex != null && pc != null) {
			TurnHalfHex();
			// Unlike the earlier value, this measures from the cell under the hit point rather
			// than from the highest tile.
			hexSideFacing = DirectionUtility.GetDirectionBetweenTwoVectors(HexCoordinates.ToWorldPosition(hexGrid.GetCellCoordinatesAtPosition(hit.point)) , hit.point);

			// These measure how far the facing is from each perpendicular of the diagonal
			// direction. Whichever half is closer decides the rotation, which stays 60 or becomes
			// 240.
			double leftDiff  = DirectionUtility.AngleDifferenceTwo((float)hexSideFacing, (float)overlayingHex - 90);
			double rightDiff = DirectionUtility.AngleDifferenceTwo((float)hexSideFacing, (float)overlayingHex + 90);

			var rotation = 60;

			if (leftDiff > rightDiff) {
				rotation = rotation + 180;
			}
			cursor.transform.localEulerAngles = new Vector3(90, 0, (int)overlayingHex * -1 + rotation + 120);
			hexSideFacing = DirectionUtility.GetHexagonDirectionFromRotation((int)overlayingHex + rotation - 135);


			// The direction is recomputed toward the chosen half of the hex instead of its centre.
			fromCharacterToCursor = DirectionUtility.GetDirectionBetweenTwoVectors(HexCoordinates.ToWorldPosition(origin), HexCoordinates.ToWorldPositionOffset(hexCoordinatePosition, hexSideFacing));

		} else {
			TurnHex();
		}
	}
}
