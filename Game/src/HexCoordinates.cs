using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A tile of the hex grid in axial coordinates (X along a row, Z across rows; Y = -X - Z is the
/// third cube coordinate) with the height of its top. Two coordinates are equal when X and Z are:
/// the height never takes part, so a column is looked up with any height.
/// Tiles are pointy-topped with an outer radius of 1; a level of height is 0.5 world units.
/// </summary>
[Serializable]
public class HexCoordinates : TyrantSerializable, IEquatable<HexCoordinates>
{
    public const float SQRT3 = 1.7320508f;

    public int X;
    public int Z;
    public int Height;

    [XmlIgnore]
    public int x { get { return X; } set { X = value; } }
    [XmlIgnore]
    public int z { get { return Z; } set { Z = value; } }
    [XmlIgnore]
    public int height { get { return Height; } set { Height = value; } }
    /// <summary>The third cube coordinate.</summary>
    [XmlIgnore]
    public int Y { get { return -X - Z; } }

    public HexCoordinates() { }

    public HexCoordinates(int x, int z) : this(x, z, 0) { }

    public HexCoordinates(int x, int z, int height)
    {
        X = x;
        Z = z;
        Height = height;
    }

    /// <summary>Offset coordinates (odd rows shifted half a tile) to axial, as HexGrid.CreateCell places them.</summary>
    public static HexCoordinates FromOffsetCoordinates(int x, int z, int height)
    {
        return new HexCoordinates(x - z / 2, z, height);
    }

    /// <summary>The centre of the tile's top in world space.</summary>
    public static Vector3 ToWorldPosition(HexCoordinates coordinates)
    {
        return new Vector3((coordinates.X + coordinates.Z * 0.5f) * SQRT3, coordinates.Height * 0.5f, coordinates.Z * 1.5f);
    }

    /// <summary>The tile's centre pushed horizontally to the middle of the side facing <paramref name="direction"/>.</summary>
    public static Vector3 ToWorldPositionOffset(HexCoordinates coordinates, DirectionUtility.sideHexagonDirections direction)
    {
        float bearing = (int)direction * Mathf.Deg2Rad;
        return ToWorldPosition(coordinates) + new Vector3(Mathf.Sin(bearing), 0, Mathf.Cos(bearing)) * (SQRT3 * 0.5f);
    }

    /// <summary>The tile whose hexagon holds the point's x and z (height 0).</summary>
    public static HexCoordinates FromPosition(Vector3 position)
    {
        float fz = position.z / 1.5f;
        float fx = position.x / SQRT3 - fz * 0.5f;
        float fy = -fx - fz;
        int rx = Mathf.RoundToInt(fx);
        int ry = Mathf.RoundToInt(fy);
        int rz = Mathf.RoundToInt(fz);
        float dx = Mathf.Abs(rx - fx);
        float dy = Mathf.Abs(ry - fy);
        float dz = Mathf.Abs(rz - fz);
        // The component that rounded furthest is rebuilt from the other two, so X + Y + Z stays 0.
        if (dx > dy && dx > dz)
        {
            rx = -ry - rz;
        }
        else if (dz > dy)
        {
            rz = -rx - ry;
        }
        return new HexCoordinates(rx, rz);
    }

    /// <summary>The neighbouring tile across the side facing <paramref name="direction"/> (height 0).</summary>
    public static HexCoordinates GetNeighborCoords(HexCoordinates coordinates, DirectionUtility.sideHexagonDirections direction)
    {
        return GetNeighborCoords(coordinates, direction, 1);
    }

    /// <summary>The tile <paramref name="steps"/> tiles away in a straight line toward <paramref name="direction"/> (height 0).</summary>
    public static HexCoordinates GetNeighborCoords(HexCoordinates coordinates, DirectionUtility.sideHexagonDirections direction, int steps)
    {
        int side = DirectionUtility.SideIndex(direction);
        return new HexCoordinates(coordinates.X + HexTerrain.neighborX[side] * steps, coordinates.Z + HexTerrain.neighborZ[side] * steps);
    }

    /// <summary>The number of steps between two tiles, heights ignored.</summary>
    public static int DistanceBetweenTwoCoordinates(HexCoordinates a, HexCoordinates b)
    {
        int dx = a.X - b.X;
        int dz = a.Z - b.Z;
        return (Math.Abs(dx) + Math.Abs(dz) + Math.Abs(dx + dz)) / 2;
    }

    public bool Equals(HexCoordinates other)
    {
        return !ReferenceEquals(other, null) && X == other.X && Z == other.Z;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as HexCoordinates);
    }

    public override int GetHashCode()
    {
        return (X * 73856093) ^ (Z * 19349663);
    }

    public static bool operator ==(HexCoordinates a, HexCoordinates b)
    {
        if (ReferenceEquals(a, null))
        {
            return ReferenceEquals(b, null);
        }
        return a.Equals(b);
    }

    public static bool operator !=(HexCoordinates a, HexCoordinates b)
    {
        return !(a == b);
    }

    public override string ToString()
    {
        return "(" + X + ", " + Z + ", " + Height + ")";
    }
}
