using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Orbit camera around a target point. Right-drag rotates it, release snaps it to multiples of
/// cameraLockOnRotation, the wheel zooms, and the screen edges pan it.
/// </summary>
[AddComponentMenu("Camera-Control/Mouse Orbit with zoom")]
public class LevelCameraManager : MonoBehaviour {

	/// <summary> Cardinal direction that the camera is facing </summary>
	public DirectionUtility.directionType cameraDirection;
	/// <summary> Direction that the camera is facing based on a hexagonal grid (NE, E, SW... etc. west) </summary>
	public DirectionUtility.sideHexagonDirections cameraHexDirection;
	private DirectionUtility.sideHexagonDirections lastCameraHexDirection;
	
	/// <summary> The camera manager is a singleton, it is accessed multiple times in this action game </summary>
	public static LevelCameraManager _instance;
	
	/// <summary> (DEBUG) used for knowing how many times the camera is allowed to face at a specific angle in game. </summary>
	public float cameraLockOnRotation;

	public float cameraSmooth;
	
	/// <summary> OBJECT that we are directly facing, circled around when turning the camera, used as a focal point </summary>
	public Vector3 target;
	
	private GameObject debugObj;
	private GameObject debugObjPrefab;

	private Vector3 targetLerp;
	
	// The default distance we are from the object, moved closer or further appropriately
	// when the user zooms into or out of the game
	public float distance;
	private float distanceXZ;
	
	/// <summary> Determines how fast the camera can turn in the X direction of the grid </summary>
	public float xSpeed;
	/// <summary> Determines how fast the camera can turn in the Y direction of the grid </summary>
	public float ySpeed;
	/// <summary> TRUE if the player is currently moving the camera around. If so, the camera won't snap to angles. </summary>
	public bool isTurning;

	private bool hasCompletedFlickTurn;

	/// <summary> Where the camera wants to face next </summary>
	private float desiredX;

	/// <summary>
	/// (DEBUG) this is to determine how fast the scroll wheel will literally wheel into the action.
	/// </summary>
	public float zoomSpeed;
	
	/// <summary> Position the camera is moved to at the end of the frame </summary>
	private Vector3 nextPosition;

	/// <summary> (DEBUG) Clamps Y axis and limits the angle of the camera to the lowest degree possible. You can't face straight down due to the game being isometric at all times </summary>
	public float yMinLimit;
	/// <summary> (DEBUG) Clamps Y axis and limits the angle of the camera to the highest degree possible. You can't face straight up due to the game being isometric at all times </summary>
	public float yMaxLimit;

	/// <summary> How close the player can get to the object. </summary>
	public float distanceMin;
	public float distanceMax;

	/// <summary> How quick the camera should smoothly rotate from angle to angle between camera resting positions </summary>
	public float turnLerpSpeed;
	
	/// <summary> Y Position of the camera in space. Since this isn't top-down, our y axis in this case is what we will turn the most. </summary>
	public float xRotation;

	private float yRotation;
	private float z;

	/// <summary> How close to the edge of the screen should it be when the camera should be "edge scrolling" e.g. moving when the player is at the side of the screen </summary>
	public float edgeBoundary;
	/// <summary> How fast the camera should move when the player is edge scrolling </summary>
	public float edgeSpeed;

	private Vector3 offset;

	private float turnCameraX;

	public float flickFrames;
	public float maxFlickFrames;
	public float minFlickStrength;

	public bool isEdgeScrolling;

	private int angleToLockOn;
	// -----------------------------------------------------------------------------------
	// PLAYER INPUT
	// -----------------------------------------------------------------------------------

	public void Awake(){
		// Singleton. A duplicate destroys its GameObject.
		if ( _instance != null && _instance != this ){
			Destroy( this.gameObject );
			return;
		}
		_instance = this;
	}

	// -----------------------------------------------------------------------------------
	// INIT
	// -----------------------------------------------------------------------------------
	
	void Start() {
		hasCompletedFlickTurn = true;
		target = HexGrid._instance.middleOfHexMap();
		
		var angles = transform.eulerAngles;
		xRotation = angles.y;
		yRotation = angles.x;
		z = angles.z;
		debugObjPrefab = Resources.Load("Prefab/DebugObj") as GameObject;

		// INIT RIGIDBODY
		// ---------------
		if( GetComponent<Rigidbody>() )  {
			GetComponent<Rigidbody>().freezeRotation = true;
		}
		
		cameraDirection = DirectionUtility.directionType.NORTH;
		cameraHexDirection = DirectionUtility.sideHexagonDirections.NORTHWEST;
		lastCameraHexDirection = cameraHexDirection;

		nextPosition = transform.position;
		targetLerp = target;

		offset = new Vector3(0, 0, 0);
	}
	
	// -----------------------------------------------------------------------------------
	// CAMERA INPUT
	// -----------------------------------------------------------------------------------

	/// <summary> Camera turns to the right from chosen angle (should only be used within lock-on rotations) </summary>
	private void RotateRight() {
		// Rounds to the nearest lock angle first, then steps one lock angle. For example, with a
		// step of 60 and a rotation of 130, the target is 120 + 60 = 180.
		desiredX = RotationUtility.RoundAngle( xRotation, cameraLockOnRotation) + cameraLockOnRotation;
	}

	/// <summary> Camera turns to the left from chosen angle (should only be used within lock-on rotations) </summary>
	private void RotateLeft() {
		desiredX = RotationUtility.RoundAngle( xRotation, cameraLockOnRotation) - cameraLockOnRotation;
	}
	private void Update() {
		isEdgeScrolling=false;
		
		// Snap Wheel to yOffsetRange
		var wheel = Input.GetAxis("Mouse ScrollWheel");
		// A zero axis value means no wheel movement this frame.
		if ( wheel != 0 && _instance != null ){
  			_instance.Zoom( wheel );
		}
		
		// Dragging starts only once the camera has settled within a quarter step of its target,
		// such as 15 degrees for a 60-degree step. An ongoing drag continues regardless.
		if ( Input.GetMouseButton(1) && (Mathf.Abs(RotationUtility.AngleDifference(xRotation, desiredX)) < cameraLockOnRotation/4 || isTurning) ) {
			// Normal Camera Behavior when right click is held
			yRotation -= Input.GetAxis("Mouse Y") * ySpeed;
			Screen.lockCursor=true;
			// Drag speed scales with distance, so a zoomed-out camera turns further for the same
			// mouse motion.
			turnCameraX += Input.GetAxis( "Mouse X" ) * xSpeed * distance;
			xRotation += Input.GetAxis( "Mouse X" ) * xSpeed * distance;
			
			flickFrames+=1;

			isTurning = true;
			hasCompletedFlickTurn = false;
		} else {
			// When the user stops turning the camera
			isTurning = false;

			// Flick behavior, if the user has rapidly moved the camera for fewer than maxFlickFrames frames, we will lock the camera to the nearest angle the lazy way.
			if(flickFrames<maxFlickFrames && !hasCompletedFlickTurn){
				if(turnCameraX < -1*minFlickStrength){
					RotateLeft();
				}
				if(turnCameraX > minFlickStrength){
					RotateRight();
				}
				turnCameraX=0;
				xRotation = Mathf.LerpAngle(xRotation,desiredX, turnLerpSpeed);
				// Standard Camera Behavior
				if(Mathf.Abs(RotationUtility.AngleDifference(xRotation, desiredX)) < cameraLockOnRotation/4) {
					// The flick ends within a quarter step. Until then, desiredX keeps being
					// approached each frame.
					hasCompletedFlickTurn=true;
				}
			} else {
				// Turn towards nearest angle after completing camera turn
				desiredX = RotationUtility.RoundAngle( xRotation, cameraLockOnRotation);
				flickFrames=0;
				turnCameraX=0;
				xRotation = Mathf.LerpAngle(xRotation,desiredX, turnLerpSpeed);
			}
			
			Cursor.visible = true;
			Screen.lockCursor = false;

			var eulerAngles = transform.rotation.eulerAngles;
			// Pan axes use only the yaw, so edge scrolling stays horizontal whatever the camera's
			// pitch.
			var forward = Quaternion.AngleAxis(eulerAngles.y, Vector3.up) * Vector3.forward;
			var right = Quaternion.AngleAxis(90, Vector3.up) * forward;

			if (Input.mousePosition.x > Screen.width - edgeBoundary) {
				// Target and its smoothed copy move together, so panning does not lag behind.
				target += right * edgeSpeed;
				targetLerp  += right * edgeSpeed;
				isEdgeScrolling=true;
			} else if (Input.mousePosition.x < edgeBoundary) {
				target += -1*right * edgeSpeed;
				targetLerp  += -1*right * edgeSpeed;

				isEdgeScrolling=true;
			}
			if (Input.mousePosition.y > Screen.height - edgeBoundary) {
				target += forward * edgeSpeed;
				targetLerp  += forward * edgeSpeed;
				isEdgeScrolling=true;
			} else if (Input.mousePosition.y < edgeBoundary) {
				target += -1*forward * edgeSpeed;
				targetLerp  += -1*forward * edgeSpeed;
				isEdgeScrolling=true;
			}
		}

		yRotation = ClampAngle(yRotation, yMinLimit, yMaxLimit);
		var rotation    = Quaternion.Euler( yRotation, xRotation, 0 );
		var negDistance = new Vector3( 0.0f, 0.0f, -distance );
		// The camera eases toward the target by cameraSmooth each frame.
		targetLerp = Vector3.Lerp(targetLerp, target, cameraSmooth);
		nextPosition = rotation * negDistance + targetLerp;
		
		transform.rotation = rotation;
		transform.position = nextPosition;

		// Determining which direction the camera is facing when the player moves the camera
		var angles = transform.eulerAngles;
		var cameraAngle    = RotationUtility.ClampAngle( angles.y); 
		// A 15-degree offset shifts the hex direction boundaries relative to the cardinal ones.
		var cameraAngleHex = RotationUtility.ClampAngle( angles.y  + 15); 
		
		cameraDirection    = DirectionUtility.GetDirectionFromRotation( cameraAngle);
		cameraHexDirection = DirectionUtility.GetHexagonDirectionFromRotation( cameraAngleHex);
		
		// Orthographic size follows distance. For example, a distance of 20 gives a size of 5, so
		// zoom works in orthographic mode.
		Camera.main.orthographicSize = distance/4f;
	}

	// -------------------------------------------------------------------------------------
	// CAMERA METHODS
	// -------------------------------------------------------------------------------------

	public void Zoom( float input ) {
		// Scrolling up (positive input) reduces distance, and the result is clamped to the min and
		// max distance.
		distance = Mathf.Clamp( distance - ( input * zoomSpeed ), distanceMin, distanceMax );
	}

	/// <summary> Normalizes an angle and clamps it between min and max </summary>
	public static float ClampAngle( float angle, float min, float max ) {
		// The angle is normalized first, so the clamp applies to the normalized value, not to any
		// wrapped range.
		return Mathf.Clamp( RotationUtility.ClampAngle( angle ), min, max );
	}
}
