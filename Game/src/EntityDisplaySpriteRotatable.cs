/*
 * Picks the sprite-sheet row so a 2D unit appears turned correctly from the camera's viewpoint.
 * The unit's hex facing is compared with the camera's rotation, and the resulting eight-way
 * direction selects the row.
 */
using UnityEngine;

public class EntityDisplaySpriteRotatable : EntityDisplaySprite
{
    private Camera mainCamera;

    protected Vector3 maxScale;

    public override void Start()
    {
        base.Start();
        mainCamera = Camera.main;
        // Records the scale at start for subclasses.
        maxScale = this.transform.localScale;
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
    }
    
	public override void faceHexDirection()
	{
		// The clamped difference between camera angle and facing picks one of eight directions;
		// for example SOUTH selects row 0 and NORTH row 4.
		float playerAngle = RotationUtility.ClampAngle (LevelCameraManager._instance.xRotation);
		float myDirection = DirectionUtility.getHexagonFloatFromDirection (hexDirection);
		float rotationFromMe = RotationUtility.ClampAngle (playerAngle - myDirection);
		DirectionUtility.directionType dt = DirectionUtility.GetDirectionFromRotation (rotationFromMe);


		// A direction with no matching case leaves the current row unchanged.
		switch (dt) {
		case DirectionUtility.directionType.NORTH: 
			this.currentFrame.y = 4;
			break;
		case DirectionUtility.directionType.SOUTH:
			this.currentFrame.y = 0;
			break;
		case DirectionUtility.directionType.EAST:
			this.currentFrame.y = 2;
			break;
		case DirectionUtility.directionType.WEST:
			this.currentFrame.y = 6;
			break;
		case DirectionUtility.directionType.NORTH_WEST:
			this.currentFrame.y = 3;
			break;
		case DirectionUtility.directionType.NORTH_EAST:
			this.currentFrame.y = 5;
			break;
		case DirectionUtility.directionType.SOUTH_WEST:
			this.currentFrame.y = 1;
			break;
		case DirectionUtility.directionType.SOUTH_EAST:
			this.currentFrame.y = 7;
			break;
		}

	}
}
