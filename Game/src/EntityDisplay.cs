/*
 * Abstract base for an entity's visual, holding its grid position and hex facing. Start applies
 * the facing once; the other virtual hooks are empty here, so subclasses override only what they
 * use.
 */
using UnityEngine;

public abstract class EntityDisplay : MonoBehaviour
{
    public HexCoordinates gridPosition;
    public DirectionUtility.sideHexagonDirections hexDirection;

    public abstract void setRendererEnabled(bool enabled);

    // Use this for initialization
    public virtual void Start()
    {
        faceHexDirection();
    }

    public virtual void faceVector(Vector3 face)
    {

    }

    public virtual void Awake()
    {
    }

    public virtual void Init()
    {
    }

    // Update is called once per frame
    public virtual void Update()
    {
    }

	public virtual void faceHexDirection()
	{
	}
}
