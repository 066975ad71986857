using System;
using UnityEngine;

/// <summary>
/// Where an order points: the target tile as an offset from the acting unit (dx, dz), and the
/// facing the unit ends with.
/// </summary>
[Serializable]
public class MoveDirection
{
	public sbyte dx;
	public sbyte dz;
	public DirectionUtility.sideHexagonDirections endTileFacing = DirectionUtility.sideHexagonDirections.northEast;

	public MoveDirection()
	{
	}

	public MoveDirection(DirectionUtility.sideHexagonDirections facing)
	{
		endTileFacing = facing;
	}

	public MoveDirection(sbyte dx, sbyte dz, DirectionUtility.sideHexagonDirections facing)
	{
		this.dx = dx;
		this.dz = dz;
		endTileFacing = facing;
	}

	/// <summary>The tile the offset reaches from start (height 0).</summary>
	public HexCoordinates newHexCoordinates(HexCoordinates start)
	{
		return new HexCoordinates(start.X + dx, start.Z + dz);
	}

	/// <summary>The offset in world space (y 0); zero when there is no offset.</summary>
	public Vector3 ToVector3()
	{
		return HexCoordinates.ToWorldPosition(new HexCoordinates(dx, dz));
	}

	public bool SameAs(MoveDirection other)
	{
		return other != null && dx == other.dx && dz == other.dz && endTileFacing == other.endTileFacing;
	}

	public override string ToString()
	{
		return "(" + dx + "," + dz + ") facing " + endTileFacing;
	}
}
