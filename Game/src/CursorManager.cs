using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base cursor: raycasts the mouse onto tiles, snaps a smoothed cursor object to the highest tile
/// there, and forwards per-frame updates to an attached ability.
/// </summary>
public class CursorManager : MonoBehaviour {

    public float cursorHeight;
	public bool inSpellRange;
    
	public static CursorManager _instance;

	/// <summary> Current grid we are interacting with </summary>
	protected HexGrid hexGrid;
	/// <summary> Object that we are moving and getting location data from </summary>
	protected GameObject cursor;
	/// <summary> Object that we move towards </summary>
	protected SmoothPosition cursorSmooth;

	/// <summary> Debug Text displaying the coordinates that the cursor is over</summary>
	private Text cursorCoordDisplay;

	/// <summary> Direction of the cursor from the character on a hexagon (6 sides) </summary>
	public DirectionUtility.sideHexagonDirections hexSideFacing;
	public HexCoordinates lastHighlightedTile;
	public DirectionUtility.sideHexagonDirections lastHexSideFacing;

    /// <summary> Location of the cube that the cursor is on </summary>
    public HexCoordinates hexCoordinatePosition;

	public GameObject debugObj;
	public GameObject debugPrefab;
	public List<GameObject> debugObjs;

	public bool cursorHitTile;

    private AbilityInstance currentAbilityInstance = null;

    public Move currentMove = null;
	public RaycastHit hit;

	
	public void Awake(){
		// Singleton. A second instance destroys its whole GameObject, not just this component.
		if ( _instance != null && _instance != this ){
			Destroy( this.gameObject );
			return;
		}
		_instance = this;
	}
	
	// Use this for initialization
	public virtual void Start () {
		cursor       = GameObject.Find( "CursorObject" );
		// Adds TileCursor only if it is missing, so a component set up in the scene is kept.
		if(cursor.GetComponent<TileCursor>() == null){
			cursor.AddComponent<TileCursor>();
		}
		hexGrid      = GameObject.Find( "Hex Grid" ).GetComponent<HexGrid>();
		cursorSmooth = cursor.GetComponent<SmoothPosition>();
		debugPrefab = Resources.Load("Prefab/DebugObj") as GameObject;

        cursorCoordDisplay = GameObject.Find("UIManager/UICanvas/CursorCoordinates/Text").GetComponent<Text>();
	}
	
	// Update is called once per frame
	public virtual void Update() {
		// Build Ray
		Ray ray       = Camera.main.ScreenPointToRay( Input.mousePosition );
		// Reset every frame. It stays false and the position is not updated when no tile is under
		// the mouse.
		cursorHitTile = false;
		// The facing from the previous frame is stored before DefaultCursorBehavior overwrites it,
		// so callers can detect a change.
		lastHexSideFacing  = hexSideFacing;
		// Check Hits
		RaycastHit[] hits = Physics.RaycastAll( ray );
		if ( hits.Length > 0 ) {
            // Sort hits by closest to camera
            System.Array.Sort( hits, ( hit1, hit2 ) => hit1.distance.CompareTo( hit2.distance ) );
            // Check all objects hit, from Closest to farthest
            foreach ( RaycastHit h in hits ) {
                // Found one piece of land that is a tile
                if ( h.transform.tag == "Tile" ) {
                    hit = h;
                    cursorHitTile = true;
					// The hit point is nudged 0.1 units along the camera's forward direction, so a
					// hit exactly on a tile surface or edge resolves into that tile rather than a
					// neighbour.
					HexCoordinates cursor = HexCoordinates.FromPosition( hit.point + LevelCameraManager._instance.transform.forward*.1f);
					// Stacked tiles resolve to the top one. If there is none, the position is kept
					// but DefaultCursorBehavior still runs.
					cursor = hexGrid.GetHighestTile(cursor);
					if (cursor != null) {
						Vector3 cellPos = HexCoordinates.ToWorldPosition(cursor);

						// Set Position of the cursor
						cursorSmooth.destination = new Vector3(cellPos.x, cellPos.y + cursorHeight, cellPos.z);
						hexCoordinatePosition = cursor;
					}
					DefaultCursorBehavior();
					// Only the nearest tile hit is processed, because hits were sorted by
					// distance.
					break;
                }
			}

		}

		// Runs after cursor positioning, so the ability sees this frame's tile.
		if (currentAbilityInstance != null) {
            currentAbilityInstance.CursorManagerUpdate();
        }
		cursorCoordDisplay.text = "X:" + hexCoordinatePosition.X + ", Z:" + hexCoordinatePosition.Z + ", H:" + hexCoordinatePosition.height;
	}
	
	protected virtual void DefaultCursorBehavior() {
	}

	protected void TurnHex() {
		cursor.GetComponent<EntityDisplaySprite>().currentFrame.x = TileCursor.WHOLE;
	}
	protected void TurnHalfHex() {
		cursor.GetComponent<EntityDisplaySprite>().currentFrame.x = TileCursor.HALF;
	}
	/// <summary> The cursor is used to show the direction the unit is facing, this is my ugly hack to kind of make a cone </summary>
	protected void TurnTriangle() {
		cursor.GetComponent<EntityDisplaySprite>().currentFrame.x = TileCursor.SIDE;
		// Frame index 2 is the triangle. Its rotation follows facing with a -90 degree base offset
		// for the sprite orientation.
		cursor.transform.localEulerAngles = new Vector3(90, 0, (int)hexSideFacing * -1 - 90);
	}

    public void DetachAbilityInstance() {
        if (currentAbilityInstance != null) {
            currentAbilityInstance.DetachFromCursorManager();
        }
        currentAbilityInstance = null;
        currentMove = null;
    }

    public void AttachAbilityInstance(AbilityInstance ability, Move move) {
		// Detaches the previous ability first, so at most one ability receives cursor updates.
		// Attaching null simply clears it.
		DetachAbilityInstance();
        if (ability != null) {
            ability.AttachToCursorManager();
        }

        currentAbilityInstance = ability;
        currentMove = move;
    }
}
