using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The highlighted ground under the requested move: a whole tile, a half or a side. The part is
/// drawn by a child mesh that uses the overlay material of <see cref="TileHighlights"/>.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class TileCursor : MonoBehaviour {

    public const int WHOLE = 0;
    public const int HALF = 1;
    public const int SIDE = 2;

    private static readonly Vector3[] frameDirection = { Vector3.zero, Vector3.right, Vector3.left };

    public static readonly Color partColor = new Color(1f, 1f, 1f, 0.32f);

    private SpriteRenderer spriteRenderer;
    private EntityDisplaySprite display;
    private GroundDecal decal;

    /// <summary>Builds the mesh of the highlighted part.</summary>
    private readonly MeshBuilder builder = new MeshBuilder();
    private GameObject partObject;
    private Mesh mesh;
    private MeshRenderer partRenderer;
    private int lastFrame = -1;

    /// <summary>The tile the cursor is placed over.</summary>
    public HexCoordinates Tile { get; private set; }

    /// <summary>The sides taken by the cursor.</summary>
    public List<int> Sides { get; private set; }

    private void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        display = GetComponent<EntityDisplaySprite>();
        decal = GetComponent<GroundDecal>();
        if (decal == null) {
            decal = gameObject.AddComponent<GroundDecal>();
        }
        Sides = new List<int>();
        // The part lives on its own object rather than a child, so OnDestroy has to destroy it
        // along with the mesh.
        partObject = new GameObject(name + " (tile part)");
        mesh = new Mesh();
        mesh.name = name + " (tile part)";
        partObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        partRenderer = partObject.AddComponent<MeshRenderer>();
        partRenderer.sharedMaterial = TileHighlights.OverlayMaterial();
        partRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        partRenderer.receiveShadows = false;
        partRenderer.enabled = false;
    }

    private void OnDisable() {
        if (partRenderer != null) partRenderer.enabled = false;
        // Clearing Tile and Sides here means a re-enabled cursor starts with nothing placed.
        Tile = null;
        Sides.Clear();
    }

    private void OnDestroy() {
        if (partObject != null) Destroy(partObject);
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>The side of a hex that faces along <paramref name="direction"/>.</summary>
    public static int SideToward(Vector2 direction) {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Rounds the angle to the nearest 60° step, then maps it to a side index that runs the
        // other way round from the angle. The +6 and second % 6 keep the result in 0..5, because
        // C#'s % keeps the sign of a negative angle.
        return (((1 - Mathf.RoundToInt(angle / 60f)) % 6) + 6) % 6;
    }

    /// <summary>The piece around one middle side, as a polygon from the tile's centre through its corners.</summary>
    public static List<Vector2> Part(int middleSide, bool half) {
        var corners = new List<Vector2> { Vector2.zero };
        int first = half ? middleSide - 1 : middleSide;
        int last = half ? middleSide + 1 : middleSide;
        // A whole side gives the centre plus two corners, a triangle. A half gives the centre plus
        // four corners, three sides' worth. Corner is handed indices below 0 or above 5 when the
        // middle side sits at either end.
        for (int corner = first; corner <= last + 1; corner++) {
            corners.Add(HexTerrain.Corner(corner));
        }
        return corners;
    }
}
