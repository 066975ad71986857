using UnityEngine;

/// <summary>
/// Directions on the hex grid. A side direction's value is its compass bearing in degrees
/// (0 = +z, 90 = +x), so it can be used as a yaw.
/// </summary>
public static class DirectionUtility
{
    /// <summary>The six sides of a tile, as bearings.</summary>
    public enum sideHexagonDirections
    {
        northEast = 30,
        east = 90,
        southEast = 150,
        southWest = 210,
        west = 270,
        northWest = 330,
        NORTHWEST = northWest
    }

    /// <summary>Eight compass directions, 45 degrees apart starting at north.</summary>
    public enum directionType
    {
        NORTH,
        NORTH_EAST,
        EAST,
        SOUTH_EAST,
        SOUTH,
        SOUTH_WEST,
        WEST,
        NORTH_WEST
    }

    /// <summary>The side's index 0..5 (north-east first, clockwise), as HexTerrain numbers sides.</summary>
    public static int SideIndex(sideHexagonDirections direction)
    {
        return (((int)direction - 30) / 60 % 6 + 6) % 6;
    }

    public static HexCoordinates GetHexagonNeighbor(HexCoordinates coordinates, sideHexagonDirections direction)
    {
        return HexCoordinates.GetNeighborCoords(coordinates, direction);
    }

    /// <summary>
    /// The bearing of the corner line from <paramref name="from"/> that <paramref name="to"/> lies on
    /// (0, 60, ..., 300), or null when <paramref name="to"/> is on no corner line.
    /// </summary>
    public static int? areHexagonsDiagonal(HexCoordinates from, HexCoordinates to)
    {
        if (from == null || to == null)
        {
            return null;
        }
        int dx = to.X - from.X;
        int dz = to.Z - from.Z;
        if (dx == 0 && dz == 0)
        {
            return null;
        }
        if (dx == dz)
        {
            return dx > 0 ? 60 : 240;
        }
        if (dx == -2 * dz)
        {
            return dz < 0 ? 120 : 300;
        }
        if (dz == -2 * dx)
        {
            return dx > 0 ? 180 : 0;
        }
        return null;
    }

    /// <summary>The side direction nearest to the horizontal bearing from one point to another.</summary>
    public static sideHexagonDirections GetDirectionBetweenTwoVectors(Vector3 from, Vector3 to)
    {
        float bearing = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
        return GetHexagonDirectionFromRotation(bearing);
    }

    /// <summary>The unsigned smallest difference of two angles, 0 to 180.</summary>
    public static float AngleDifferenceTwo(float a, float b)
    {
        return Mathf.Abs(RotationUtility.AngleDifference(a, b));
    }

    /// <summary>The side direction nearest to a bearing: [0, 60) gives 30, [60, 120) gives 90, and so on.</summary>
    public static sideHexagonDirections GetHexagonDirectionFromRotation(float angle)
    {
        int sector = (int)(RotationUtility.ClampAngle(angle) / 60f) % 6;
        return (sideHexagonDirections)(sector * 60 + 30);
    }

    /// <summary>The compass direction nearest to a bearing.</summary>
    public static directionType GetDirectionFromRotation(float angle)
    {
        return (directionType)(Mathf.RoundToInt(RotationUtility.ClampAngle(angle) / 45f) % 8);
    }

    public static float getHexagonFloatFromDirection(sideHexagonDirections direction)
    {
        return (int)direction;
    }
}
