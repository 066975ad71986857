/*
 * Shows or hides a UI element each frame by setting its SmoothScale target: the scale it starts
 * with becomes its full size, and it starts at zero. It hides while the level camera turns past a
 * frame limit, and calls onHidden on every frame its scale is at or below 0.25 on either axis.
 */
using UnityEngine;

[RequireComponent(typeof(SmoothScale))]
public class UIThing : MonoBehaviour
{
    public Vector3 maxScale;
    protected SmoothScale ss;
    public HexCoordinates currentTileCoord;

    public virtual void Start()
    {
        ss = gameObject.GetComponent<SmoothScale>();
        // Read before the zeroing below, so the authored scale is kept as the full size.
        maxScale = transform.localScale;
        transform.localScale = Vector3.zero;
    }

    public virtual void Update()
    {
        if (ShouldShow())
            Show();
        else
            Hide();
    }

    public virtual bool ShouldShow()
    {
        return LevelCameraManager._instance == null 
               || LevelCameraManager._instance.isTurning == false 
               || LevelCameraManager._instance.flickFrames <= MasterSettings.instance.internalSettings.turnOffUIFrames;
    }

    public virtual void Show()
    {
        ss.newScale = maxScale;
    }

    public virtual void Hide()
    {
        var currentScale = transform.localScale;
        ss.newScale = Vector3.zero;
        if (currentScale.x <= 0.25f
            || currentScale.y <= 0.25f)
        {
            onHidden();
        }
    }

    public virtual void onHidden()
    {
    }


}
