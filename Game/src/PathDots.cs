using UnityEngine;

/// <summary>A dotted step marker on the ground between the centres of two tiles.</summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class PathDots : MonoBehaviour
{
    public const int dotCount = 3;
    public const float dotRadius = 0.09f;

    public HexCoordinates start;
    public HexCoordinates end;
    public Color color = Color.white;

    private Mesh mesh;
    private readonly MeshBuilder builder = new MeshBuilder();

    /// <summary>Makes a new game object under <paramref name="parent"/> carrying dots between two tiles.</summary>
    public static PathDots Create(Transform parent, string name, HexCoordinates start, HexCoordinates end, Color color)
    {
        var node = new GameObject(name);
        node.transform.SetParent(parent, false);
        node.transform.position = Vector3.zero;
        node.transform.rotation = Quaternion.identity;
        PathDots dots = node.AddComponent<PathDots>();
        dots.start = start;
        dots.end = end;
        dots.color = color;
        dots.Rebuild();
        return dots;
    }

    private void Awake()
    {
        mesh = PathArrow.OverlayMesh(gameObject, "Path Dots");
    }

    private void OnDestroy()
    {
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>The dots: small hexagons evenly spaced strictly between the two centres.</summary>
    public void Rebuild()
    {
        builder.Clear();
        if (start != null && end != null)
        {
            Vector3 from = HexCoordinates.ToWorldPosition(start);
            Vector3 to = HexCoordinates.ToWorldPosition(end);
            for (int dot = 1; dot <= dotCount; dot++)
            {
                Vector3 centre = PathArrow.OnGround(Vector3.Lerp(from, to, (float)dot / (dotCount + 1)));
                int middle = builder.AddVertex(centre, color);
                for (int corner = 0; corner < 6; corner++)
                {
                    Vector2 offset = HexTerrain.Corner(corner) * dotRadius;
                    builder.AddVertex(centre + new Vector3(offset.x, 0, offset.y), color);
                }
                // Corners run clockwise from above, so each fan triangle faces up.
                for (int corner = 0; corner < 6; corner++)
                {
                    builder.AddTriangle(middle, middle + 1 + corner, middle + 1 + (corner + 1) % 6);
                }
            }
        }
        builder.ApplyTo(mesh);
    }
}
