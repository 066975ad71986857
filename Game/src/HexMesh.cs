using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the hex battlefield as a triangle mesh.
///
/// <para>
/// The surface comes from a <see cref="HexTerrain"/>: every tile's top is made of
/// six faces, each shaped from the terrain and subdivided unless it is flat. Top
/// vertices that share a position share one averaged normal, so the ground lights
/// as one smooth surface.
/// </para>
///
/// <para>
/// Between a tile and its neighbour a wall is hung wherever their surfaces differ;
/// at the edge of the map the wall drops to the floor.
/// </para>
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class HexMesh : MonoBehaviour
{

    #region Members

    //Public Members
    public const int slopeSubdivisions = 6;

    //Private Members
    private Mesh hexMesh;
    /// <summary>
    /// Added in Awake, so the collider exists before the first Triangulate call.
    /// </summary>
    private MeshCollider meshCollider;

    private readonly MeshBuilder builder = new MeshBuilder();

    /// <summary>
    /// The averaged normal for every top vertex, keyed by rounded position, so that
    /// shared corners light as one smooth surface.
    /// </summary>
    private readonly Dictionary<Vector3Int, Vector3> topNormals = new Dictionary<Vector3Int, Vector3>();
    private readonly List<KeyValuePair<int, Vector3Int>> topVertices = new List<KeyValuePair<int, Vector3Int>>();

    #endregion

    private void Awake()
    {
        GetComponent<MeshFilter>().mesh = hexMesh = new Mesh();
        meshCollider = gameObject.AddComponent<MeshCollider>();
        hexMesh.name = "Hex Mesh";
    }

    #region Triangulation

    public void Triangulate(Dictionary<HexCoordinates, HexCell> cells)
    {
        Triangulate(cells, HexTerrain.Of(cells));
    }

    /// <summary>
    /// Rebuilds the mesh from the shaped <paramref name="terrain"/>.
    /// </summary>
    public void Triangulate(Dictionary<HexCoordinates, HexCell> cells, HexTerrain terrain)
    {
        // Builder and normal caches are reused across rebuilds and must start empty for each one.
        builder.Clear();
        topNormals.Clear();
        topVertices.Clear();

        foreach (KeyValuePair<HexCoordinates, HexCell> cell in cells)
        {
            // Top faces and walls go into the same builder; walls carry their own flat normals and
            // are left out of smoothing.
            TriangulateTop(cell.Value, terrain);
            TriangulateWalls(cell.Value, terrain, cells);
        }

        //Every top fan's accumulated normals are now complete, so smooth each
        //vertex by the average of the faces it touches.
        foreach (KeyValuePair<int, Vector3Int> vertex in topVertices)
        {
            // Only top vertices are overwritten here; the Vector3.up placed when each was added is
            // only a placeholder.
            builder.normals[vertex.Key] = topNormals[vertex.Value].normalized;
        }

        builder.ApplyTo(hexMesh);

        //Refresh the collider so that highlighting and targeting hit the surface
        //as it now actually is, slopes, bowls and high walls included.
        meshCollider.sharedMesh = null;
        // Nulling first makes the collider pick up the rebuilt data even though the mesh object is
        // the same one.
        meshCollider.sharedMesh = hexMesh;
    }

    /// <summary>
    /// The world position of a terrain sample: a tile centre nudged to a corner or
    /// side, at a height taken from the resolved surface.
    /// </summary>
    public static Vector3 GroundPoint(Vector2 centre, Vector2 offset, float height)
    {
        // x and z are snapped so that points meeting from adjacent tiles land at the same spot and
        // share a normal key; height is halved to match the 0.5 world units per level used in
        // CreateCell.
        return new Vector3(
            HexTerrain.Snap(centre.x + offset.x),
            height * 0.5f,
            HexTerrain.Snap(centre.y + offset.y));
    }

    private void TriangulateTop(HexCell cell, HexTerrain terrain)
    {
        HexCoordinates coords = cell.coordinates;
        Vector2 centre = HexTerrain.Centre(coords.X, coords.Z);

        //Each triangular side is its own face, shaped from its own terrain. Whether
        //it is subdivided is the terrain's call — a flat face is built as a single span.
        for (int triangle = 0; triangle < 6; triangle++)
        {
            HexTerrain.Kite kite = terrain.KiteOf(coords.X, coords.Z, coords.Height, triangle);
            // A flat face is a single span: 4 vertices and 2 triangles instead of 49 vertices and
            // 72 triangles at 6 spans.
            int spans = kite.Flat ? 1 : slopeSubdivisions;

            // The grid runs from 0 to spans inclusive in both parameters of the kite, giving
            // (spans + 1)² vertices.
            int[,] ring = new int[spans + 1, spans + 1];
            for (int i = 0; i <= spans; i++)
            {
                for (int j = 0; j <= spans; j++)
                {
                    Vector2 offset = kite.PointAt((float)i / spans, (float)j / spans);
                    ring[i, j] = AddTopVertex(GroundPoint(centre, offset, kite.HeightAt(offset)), cell.color);
                }
            }

            for (int i = 0; i < spans; i++)
            {
                for (int j = 0; j < spans; j++)
                {
                    // Each grid square becomes two triangles with the same winding, so all top
                    // faces point the same way.
                    AddTopTriangle(ring[i, j], ring[i + 1, j], ring[i + 1, j + 1]);
                    AddTopTriangle(ring[i, j], ring[i + 1, j + 1], ring[i, j + 1]);
                }
            }
        }
    }

    /// <summary>
    /// Vertices are keyed by their position rounded to 1/1024, so points that meet
    /// at a shared corner gather into one averaged normal.
    /// </summary>
    private static Vector3Int PositionKey(Vector3 position)
    {
        // Points closer than about 1/2048 of a unit fall on the same key and are treated as one
        // corner.
        const float scale = 1024f;
        return new Vector3Int(
            Mathf.RoundToInt(position.x * scale),
            Mathf.RoundToInt(position.y * scale),
            Mathf.RoundToInt(position.z * scale));
    }

    private int AddTopVertex(Vector3 position, Color color)
    {
        int index = builder.AddVertex(position, color);
        builder.normals.Add(Vector3.up);

        Vector3Int key = PositionKey(position);
        if (!topNormals.ContainsKey(key))
        {
            // Starts at zero; AddTopTriangle adds each face's normal, and the sum is normalised
            // after every tile is built.
            topNormals.Add(key, Vector3.zero);
        }
        topVertices.Add(new KeyValuePair<int, Vector3Int>(index, key));
        return index;
    }

    private void AddTopTriangle(int a, int b, int c)
    {
        builder.AddTriangle(a, b, c);

        Vector3 pa = builder.vertices[a], pb = builder.vertices[b], pc = builder.vertices[c];
        // Unit face normals are summed, so each touching face counts equally whatever its area.
        Vector3 normal = Vector3.Cross(pb - pa, pc - pa).normalized;

        topNormals[PositionKey(pa)] += normal;
        topNormals[PositionKey(pb)] += normal;
        topNormals[PositionKey(pc)] += normal;
    }

    private void TriangulateWalls(HexCell cell, HexTerrain terrain, Dictionary<HexCoordinates, HexCell> cells)
    {
        HexCoordinates coords = cell.coordinates;
        Vector2 centre = HexTerrain.Centre(coords.X, coords.Z);
        // Each side is sampled at 12 equal steps, so curved ground is followed by wall pieces.
        int wallSpans = 12;

        //A side shared with a neighbour is built once, from the first three sides.
        //A side with no neighbour is always built, and drops to the floor.
        for (int triangle = 0; triangle < 6; triangle++)
        {
            HexCell neighbour;
            cells.TryGetValue(
                new HexCoordinates(
                    coords.X + HexTerrain.neighborX[triangle],
                    coords.Z + HexTerrain.neighborZ[triangle]),
                out neighbour);

            // Sides 3 to 5 with a neighbour are skipped because that neighbour builds the same
            // edge from its sides 0 to 2.
            if (neighbour != null && triangle >= 3)
            {
                continue;
            }

            Vector2 neighbourCentre = HexTerrain.Centre(
                coords.X + HexTerrain.neighborX[triangle],
                coords.Z + HexTerrain.neighborZ[triangle]);
            Vector2 toNeighbour = (neighbourCentre - centre).normalized;

            Color neighbourColor = neighbour != null ? neighbour.color : cell.color;

            //Walk the side in equal steps, comparing this tile's ground with the
            //neighbour's at each point; a wall piece is only built where they differ.
            Vector2 cornerA = HexTerrain.Corner(triangle);
            float topA = terrain.TileGroundHeight(coords.X, coords.Z, coords.Height, cornerA);
            // The neighbour height is read at the same world point, expressed from the neighbour's
            // centre, so both surfaces are compared at one spot.
            float wallA = NeighbourHeight(terrain, neighbour, centre + cornerA - neighbourCentre);

            for (int step = 1; step <= wallSpans; step++)
            {
                Vector2 cornerB = Vector2.Lerp(
                    HexTerrain.Corner(triangle),
                    HexTerrain.Corner(triangle + 1),
                    (float)step / wallSpans);

                float topB = terrain.TileGroundHeight(coords.X, coords.Z, coords.Height, cornerB);
                float wallB = NeighbourHeight(terrain, neighbour, centre + cornerB - neighbourCentre);

                // A piece is skipped only when both of its ends match within 0.0001, so a span
                // that touches only at one end still gets a wall.
                bool flat = Mathf.Abs(topB - wallB) <= 0.0001f && Mathf.Abs(topA - wallA) <= 0.0001f;

                if (!flat)
                {
                    //The higher of the two surfaces gives the top of the wall.
                    bool front = topB + topA >= wallB + wallA;

                    AddWall(
                        GroundPoint(centre, cornerA, front ? topA : wallA),
                        GroundPoint(centre, cornerB, front ? topB : wallB),
                        GroundPoint(centre, cornerB, front ? wallB : topB),
                        GroundPoint(centre, cornerA, front ? wallA : topA),
                        front ? cell.color : neighbourColor,
                        front ? neighbourColor : cell.color,
                        front ? new Vector3(toNeighbour.x, 0, toNeighbour.y) : new Vector3(-toNeighbour.x, 0, -toNeighbour.y));
                }

                cornerA = cornerB;
                topA = topB;
                wallA = wallB;
            }
        }
    }

    /// <summary>
    /// The surface height of the neighbouring tile at <paramref name="offset"/> from
    /// its own centre. Where there is no tile the wall drops to the floor.
    /// </summary>
    private static float NeighbourHeight(HexTerrain terrain, HexCell neighbour, Vector2 offset)
    {
        if (neighbour == null)
        {
            // Map edge: height 0 is the floor.
            return 0f;
        }
        HexCoordinates coords = neighbour.coordinates;
        return terrain.TileGroundHeight(coords.X, coords.Z, coords.Height, offset);
    }

    private void AddWall(
        Vector3 top0, Vector3 top1, Vector3 bottom1, Vector3 bottom0,
        Color topColor, Color bottomColor, Vector3 facing)
    {
        int v0 = AddWallVertex(top0, topColor, facing);
        int v1 = AddWallVertex(top1, topColor, facing);
        int v2 = AddWallVertex(bottom1, bottomColor, facing);
        int v3 = AddWallVertex(bottom0, bottomColor, facing);

        //Wind the quad so that its front side looks along the facing direction.
        if (Vector3.Dot(Vector3.Cross(top1 - top0, Vector3.down), facing) >= 0f)
        {
            builder.AddQuad(v0, v1, v2, v3);
        }
        else
        {
            builder.AddQuad(v1, v0, v3, v2);
        }
    }

    private int AddWallVertex(Vector3 position, Color color, Vector3 normal)
    {
        int index = builder.AddVertex(position, color);
        builder.normals.Add(normal);
        return index;
    }

    #endregion
}
