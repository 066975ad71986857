using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An arrow laid on the ground along a path of tiles, from the first tile's centre to the last's,
/// drawn with the ground overlay material.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class PathArrow : MonoBehaviour
{
    /// <summary>Half the shaft's width at width 1.</summary>
    public const float halfShaft = 0.1f;
    /// <summary>Length and half width of the head at width 1.</summary>
    public const float headLength = 0.35f;
    public const float halfHead = 0.25f;
    public const float lift = 0.05f;

    public List<HexCoordinates> path = new List<HexCoordinates>();
    public Color color = Color.white;
    /// <summary>Thickness as a multiple of the standard arrow.</summary>
    public float width = 1f;

    private Mesh mesh;
    private readonly MeshBuilder builder = new MeshBuilder();

    /// <summary>
    /// The tiles the entity passes through in <paramref name="events"/>, in order, starting at
    /// <paramref name="start"/> and ending at <paramref name="end"/>; null when it doesn't move.
    /// </summary>
    public static List<HexCoordinates> MovePath(int entityId, HexCoordinates start, HexCoordinates end, List<MiniEvent> events)
    {
        if (start == null || end == null)
        {
            return null;
        }
        var path = new List<HexCoordinates> { new HexCoordinates(start.X, start.Z) };
        HexCoordinates at = path[0];
        if (events != null)
        {
            foreach (MiniEvent miniEvent in events)
            {
                TierOneAdjustment adjustment;
                if (miniEvent == null || miniEvent.tierOneAdjustments == null
                    || !miniEvent.tierOneAdjustments.TryGetValue(entityId, out adjustment)
                    || adjustment == null || adjustment.tileAdjustment == null)
                {
                    continue;
                }
                // The same steps BattleManager animates the adjustment with.
                HexCoordinates next = adjustment.tileAdjustment.moveType == MoveType.FORCE
                    ? adjustment.tileAdjustment.force.newHexCoordinates(at)
                    : adjustment.tileAdjustment.actualMovement.newHexCoordinates(at);
                if (next != null && !next.Equals(at))
                {
                    at = new HexCoordinates(next.X, next.Z);
                    path.Add(at);
                }
            }
        }
        if (!end.Equals(at))
        {
            path.Add(new HexCoordinates(end.X, end.Z));
        }
        return path.Count < 2 ? null : path;
    }

    /// <summary>Makes a new game object under <paramref name="parent"/> carrying an arrow along <paramref name="path"/>.</summary>
    public static PathArrow Create(Transform parent, string name, List<HexCoordinates> path, Color color, float width)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent, false);
        node.transform.position = Vector3.zero;
        node.transform.rotation = Quaternion.identity;
        PathArrow arrow = node.AddComponent<PathArrow>();
        arrow.path = new List<HexCoordinates>(path);
        arrow.color = color;
        arrow.width = width;
        arrow.Rebuild();
        return arrow;
    }

    private void Awake()
    {
        mesh = OverlayMesh(gameObject, "Path Arrow");
    }

    /// <summary>A fresh mesh on the object's filter, drawn as an overlay that casts and takes no shadows.</summary>
    public static Mesh OverlayMesh(GameObject go, string name)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = TileHighlights.OverlayMaterial();
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        return mesh;
    }

    private void OnDestroy()
    {
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>A point on the ground (just above it) under a world position.</summary>
    public static Vector3 OnGround(Vector3 position)
    {
        float y = HexGrid._instance != null ? HexGrid._instance.GroundY(position, position.y) : position.y;
        return new Vector3(position.x, y + lift, position.z);
    }

    /// <summary>The arrow's mesh: a shaft along the tile centres and a head at the last one.</summary>
    public void Rebuild()
    {
        builder.Clear();
        var points = new List<Vector3>();
        foreach (HexCoordinates tile in path)
        {
            HexCoordinates top = HexGrid._instance != null ? HexGrid._instance.GetHighestTile(tile) : null;
            points.Add(OnGround(HexCoordinates.ToWorldPosition(top != null ? top : tile)));
        }
        if (points.Count >= 2)
        {
            Vector3 last = points[points.Count - 1];
            Vector3 toLast = last - points[points.Count - 2];
            toLast.y = 0;
            Vector3 headBase = last - toLast.normalized * Mathf.Min(headLength * width, toLast.magnitude);
            points[points.Count - 1] = headBase;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                AddStrip(points[i], points[i + 1], halfShaft * width);
            }
            Vector3 side = Right(toLast) * (halfHead * width);
            int left = builder.AddVertex(headBase - side, color);
            int tip = builder.AddVertex(last, color);
            int right = builder.AddVertex(headBase + side, color);
            builder.AddTriangle(left, tip, right);
        }
        builder.ApplyTo(mesh);
    }

    /// <summary>The horizontal direction a quarter turn clockwise (seen from above) from <paramref name="direction"/>.</summary>
    private static Vector3 Right(Vector3 direction)
    {
        Vector3 flat = new Vector3(direction.x, 0, direction.z).normalized;
        return new Vector3(flat.z, 0, -flat.x);
    }

    private void AddStrip(Vector3 from, Vector3 to, float halfWidth)
    {
        Vector3 side = Right(to - from) * halfWidth;
        int a = builder.AddVertex(from - side, color);
        int b = builder.AddVertex(to - side, color);
        int c = builder.AddVertex(to + side, color);
        int d = builder.AddVertex(from + side, color);
        // Back left, front left, front right: clockwise from above, so the strip faces up.
        builder.AddQuad(a, b, c, d);
    }
}
