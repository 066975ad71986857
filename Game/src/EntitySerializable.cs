using System;

/// <summary>
/// Something on the battle map: a unit or a map object. Unit ids and object ids share one id space.
/// </summary>
[Serializable]
public class EntitySerializable : TyrantSerializable
{
	public int entityId;
	public int gridX;
	public int gridZ;
	public DirectionUtility.sideHexagonDirections hexDirection = DirectionUtility.sideHexagonDirections.northEast;
	public AnimationType lastAnimation;
}
