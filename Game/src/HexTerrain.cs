using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one description of the ground: which columns have a tile, how high each top stands, and the
/// shape of its surface. The mesh, the highlights and every "how high is the ground here" question
/// read it. Heights are in levels (a level is 0.5 world units); offsets and centres are world x/z.
///
/// Tiles are pointy-topped hexagons of outer radius 1. Corner i of a tile lies clockwise seen from
/// above, starting north; side s runs from corner s to corner s + 1 and faces neighbour s
/// (north-east first). Each top is flat at its tile's height, so walls stand wherever neighbouring
/// heights differ.
/// </summary>
public class HexTerrain
{
    /// <summary>The axial step across each side.</summary>
    public static readonly int[] neighborX = { 0, 1, 1, 0, -1, -1 };
    public static readonly int[] neighborZ = { 1, 0, -1, -1, 0, 1 };

    private const float halfSqrt3 = HexCoordinates.SQRT3 * 0.5f;

    private static readonly Vector2[] corners =
    {
        new Vector2(0f, 1f),
        new Vector2(halfSqrt3, 0.5f),
        new Vector2(halfSqrt3, -0.5f),
        new Vector2(0f, -1f),
        new Vector2(-halfSqrt3, -0.5f),
        new Vector2(-halfSqrt3, 0.5f),
    };

    /// <summary>The top height of every column, keyed by (X, Z).</summary>
    private readonly Dictionary<Vector2Int, int> heights = new Dictionary<Vector2Int, int>();

    /// <summary>The ground of the given cells; an empty dictionary gives empty ground.</summary>
    public static HexTerrain Of(Dictionary<HexCoordinates, HexCell> cells)
    {
        var terrain = new HexTerrain();
        foreach (KeyValuePair<HexCoordinates, HexCell> cell in cells)
        {
            HexCoordinates coordinates = cell.Value != null ? cell.Value.coordinates : cell.Key;
            terrain.heights[new Vector2Int(coordinates.X, coordinates.Z)] = coordinates.Height;
        }
        return terrain;
    }

    /// <summary>The world x/z of a tile's centre.</summary>
    public static Vector2 Centre(int X, int Z)
    {
        return new Vector2((X + Z * 0.5f) * HexCoordinates.SQRT3, Z * 1.5f);
    }

    /// <summary>Corner <paramref name="i"/> as an offset from the centre; any integer is taken modulo 6.</summary>
    public static Vector2 Corner(int i)
    {
        return corners[((i % 6) + 6) % 6];
    }

    /// <summary>A coordinate rounded to 1/1024, so a point computed from two tile centres compares equal.</summary>
    public static float Snap(float value)
    {
        return Mathf.Round(value * 1024f) / 1024f;
    }

    /// <summary>The column's top height, or null where there is no tile.</summary>
    public int? TileHeight(int X, int Z)
    {
        int height;
        if (heights.TryGetValue(new Vector2Int(X, Z), out height))
        {
            return height;
        }
        return null;
    }

    /// <summary>The surface height (levels) of the tile at (X, Z) of the given height, at an offset from its centre.</summary>
    public float TileGroundHeight(int X, int Z, int height, Vector2 offsetFromCentre)
    {
        return height;
    }

    /// <summary>The surface height (levels) at a world x/z, or null off the map.</summary>
    public float? GroundHeight(float x, float z)
    {
        HexCoordinates tile = HexCoordinates.FromPosition(new Vector3(x, 0f, z));
        int? height = TileHeight(tile.X, tile.Z);
        if (height == null)
        {
            return null;
        }
        return TileGroundHeight(tile.X, tile.Z, height.Value, new Vector2(x, z) - Centre(tile.X, tile.Z));
    }

    /// <summary>The world y of the ground under a point, or <paramref name="fallback"/> where there is no tile.</summary>
    public float GroundY(Vector3 worldPosition, float fallback)
    {
        float? height = GroundHeight(worldPosition.x, worldPosition.z);
        return height == null ? fallback : height.Value * 0.5f;
    }

    /// <summary>The face of a tile's top over side <paramref name="side"/>: the triangle from the centre to that side.</summary>
    public Kite KiteOf(int X, int Z, int height, int side)
    {
        return new Kite(Corner(side), Corner(side + 1), TileGroundHeight(X, Z, height, Vector2.zero), true);
    }

    /// <summary>
    /// One of the six faces of a tile's top, spanned by two parameters: u runs from the centre out
    /// to the side, v along the side from its first corner to its second. Stepping (u, v), (u + 1, v),
    /// (u + 1, v + 1) runs clockwise seen from above.
    /// </summary>
    public struct Kite
    {
        private readonly Vector2 first;
        private readonly Vector2 second;
        private readonly float height;
        private readonly bool flat;

        public Kite(Vector2 first, Vector2 second, float height, bool flat)
        {
            this.first = first;
            this.second = second;
            this.height = height;
            this.flat = flat;
        }

        /// <summary>Whether the face is one plane at one height.</summary>
        public bool Flat { get { return flat; } }

        /// <summary>The offset from the tile's centre at parameters u and v (each 0 to 1).</summary>
        public Vector2 PointAt(float u, float v)
        {
            return Vector2.Lerp(first, second, v) * u;
        }

        /// <summary>The surface height (levels) at an offset from the tile's centre.</summary>
        public float HeightAt(Vector2 offset)
        {
            return height;
        }
    }
}
