using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All the hexes currently under highlight, drawn as one mesh: a fill over each highlighted tile and a rim along the
/// outline of each region, lifted just above the ground's surface. Regions are grouped by colour. When
/// <see cref="flashes"/> is set, the overlay's opacity and colour wash follow the current <see cref="TileLook"/>.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class TileHighlights : MonoBehaviour {

    public const float lift = 0.02f;
    /// <summary>How far the rim band reaches inward from a region's outline.</summary>
    public const float rimWidth = 0.12f;
    /// <summary>How strong the rim reads: its outer edge's opacity is this many times the fill's (capped at 1).</summary>
    public const float rimStrength = 2.5f;
    public bool flashes;
    private Mesh mesh;
    private bool dirty;
    private float flashMix;
    private MaterialPropertyBlock tint;
    private static Material overlayMaterial;

    public static Material OverlayMaterial() {
        if (overlayMaterial == null) {
            var lookup = Resources.Load<Shader>("Shaders/GroundOverlay");
            overlayMaterial = new Material(lookup != null ? lookup : Shader.Find("Sprites/Default"));
            overlayMaterial.name = "Ground Overlay";
        }
        return overlayMaterial;
    }

    /// <summary>Makes a new game object under <paramref name="parent"/> carrying a highlighter.</summary>
    public static TileHighlights Create(Transform parent, string name) {
        var node = new GameObject(name);
        node.transform.SetParent(parent, false);
        node.transform.position = Vector3.zero;
        node.transform.rotation = Quaternion.identity;
        return node.AddComponent<TileHighlights>();
    }

    private void Awake() {
        mesh = new Mesh();
        mesh.name = "Tile Highlights";
        GetComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.sharedMaterial = OverlayMaterial();
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
    }

    private void OnDestroy() {
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>Adds a highlight over a tile in the given colour.</summary>
    public void Add(HexCoordinates tile, Color color) {
        if (!regions.TryGetValue(color, out var tiles)) {
            tiles = new HashSet<HexCoordinates>();
            regions.Add(color, tiles);
        }
        // Tiles are stored as fresh X/Z copies, so set membership depends only on those two
        // coordinates. Only an actual insertion marks the mesh for a rebuild, so re-adding a tile
        // costs nothing.
        dirty |= tiles.Add(new HexCoordinates(tile.X, tile.Z));
    }

    /// <summary>Removes everything.</summary>
    public void Clear() {
        // Clearing an already empty highlighter leaves the dirty flag as it was.
        dirty |= regions.Count > 0;
        regions.Clear();
    }

    /// <summary>The number of highlighted tiles, in all colours.</summary>
    public int Count {
        get {
            var total = 0;
            foreach (var tiles in regions.Values) total += tiles.Count;
            return total;
        }
    }

    /// <summary>The colours there's a highlight in, in no particular order.</summary>
    public ICollection<Color> Colors { get { return regions.Keys; } }

    public bool Highlights(HexCoordinates tile, Color color) {
        // This lookup builds the same X/Z copy as Add, so a query matches a stored tile by its
        // coordinates.
        return regions.TryGetValue(color, out var tiles) && tiles.Contains(new HexCoordinates(tile.X, tile.Z));
    }

    private void LateUpdate() {
        if (dirty) Rebuild();
        // Re-tint here, after every Update but before this frame's render; with flashing switched
        // off, the last tint goes back to plain.
        if (flashes) Flash();
        else if (opacity != 1f || flashMix != 0f) ShowFlash(0f);
    }

    /// <summary>The overlay's opacity last applied by <see cref="ShowFlash"/>.</summary>
    public float Opacity { get { return opacity; } }

    /// <summary>How much of the colour wash is over the plain overlay.</summary>
    public float FlashMix { get { return flashMix; } }

    /// <summary>
    /// Blends the overlay's opacity and colour wash for a flash value between 0 (plain) and 1 (full flash), using the
    /// current look's settings. Nothing is applied when the result is unchanged.
    /// </summary>
    public void ShowFlash(float flash) {
        TileLook look = TileLook.Current;
        // At flash 0 the opacity is 1 and there is no wash. At flash 1 it takes the look's
        // off-opacity. For example, an off-opacity of 0.4 and a flash of 0.5 give an opacity of
        // 0.7.
        var opacity = Mathf.Lerp(1f, Mathf.Clamp01(look.flashOffOpacity), flash);
        var mix = flash * Mathf.Clamp01(look.flashColorAmount);
        // The property block is pushed only on a change, since Flash calls this every frame.
        if (opacity == this.opacity && mix == flashMix && look.flashColor == flashColor) return;
        this.opacity = opacity;
        flashMix = mix;
        flashColor = look.flashColor;
        if (tint == null) tint = new MaterialPropertyBlock();
        tint.SetColor("_Color", new Color(1f, 1f, 1f, opacity));
        tint.SetColor("_Flash", new Color(flashColor.r, flashColor.g, flashColor.b, flashMix));
        GetComponent<MeshRenderer>().SetPropertyBlock(tint);
    }

    private void Flash() {
        // With nothing shown, the pulse timer resets, so the next highlight starts its flash from
        // time zero.
        if (regions.Count == 0) {
            shownSince = -1f;
            ShowFlash(0f);
            return;
        }
        // Real time is used, so the pulse keeps running when the game's time scale is changed.
        if (shownSince < 0f) shownSince = Time.realtimeSinceStartup;
        ShowFlash(TileLook.Current.Flash(Time.realtimeSinceStartup - shownSince));
    }

    /// <summary>Rebuilds the mesh straight away (it's done at most once per frame otherwise, when highlights change).</summary>
    public void Rebuild() {
        dirty = false;
        builder.Clear();
        // Without a grid or terrain the mesh is still applied empty, which wipes the old
        // highlights.
        if (HexGrid._instance != null && HexGrid._instance.terrain != null) {
            foreach (var pair in regions) Build(HexGrid._instance.terrain, pair.Value, pair.Key, builder);
        }
        builder.ApplyTo(mesh);
    }

    /// <summary>
    /// The filled kites and the outline rim of a region of tiles, all in one colour, onto <paramref name="builder"/>.
    /// Tiles without a height are left out.
    /// </summary>
    public static void Build(HexTerrain terrain, ICollection<HexCoordinates> tiles, Color color, MeshBuilder builder) {
        var regionTiles = new HashSet<HexCoordinates>();
        foreach (var tile in tiles) {
            if (terrain.TileHeight(tile.X, tile.Z) != null) regionTiles.Add(new HexCoordinates(tile.X, tile.Z));
        }
        foreach (var tile in regionTiles) BuildFill(terrain, tile, color, builder);
        BuildRim(terrain, regionTiles, color, builder);
    }

    /// <summary>One tile's filled kites, at its height, raised just above the ground.</summary>
    public static void BuildFill(HexTerrain terrain, HexCoordinates tile, Color color, MeshBuilder builder) {
        int height = terrain.TileHeight(tile.X, tile.Z).Value;
        Vector2 centre = HexTerrain.Centre(tile.X, tile.Z);
        for (int side = 0; side < 6; side++) {
            HexTerrain.Kite kite = terrain.KiteOf(tile.X, tile.Z, height, side);
            // A flat kite needs one quad. A sloped one gets a 6×6 grid so the fill follows the
            // ground.
            int slices = kite.Flat ? 1 : HexMesh.slopeSubdivisions;
            int low = builder.VertexCount;
            for (int slice = 0; slice <= slices; slice++) {
                for (int arm = 0; arm <= slices; arm++) {
                    Vector2 point = kite.PointAt((float)slice / slices, (float)arm / slices);
                    builder.AddVertex(HexMesh.GroundPoint(centre, point, kite.HeightAt(point)) + Vector3.up * lift, color);
                }
            }
            for (int slice = 0; slice < slices; slice++) {
                for (int arm = 0; arm < slices; arm++) {
                    // Vertices are laid out row-major with slices+1 per row, so the quad goes to
                    // this corner, the one below it, the one diagonal to it, and the one beside
                    // it.
                    int corner = low + slice * (slices + 1) + arm;
                    builder.AddQuad(corner, corner + slices + 1, corner + slices + 2, corner + 1);
                }
            }
        }
    }

    private static Vector2Int Key(Vector2 point) {
        // Points are quantised to 1/1024 so corners shared by neighbouring tiles land on the same
        // integer key despite float noise.
        return new Vector2Int(Mathf.RoundToInt(point.x * 1024f), Mathf.RoundToInt(point.y * 1024f));
    }

    /// <summary>
    /// The ground outline of a region of tiles: one polygon per loop along its outside edges. Empty for an empty region.
    /// </summary>
    public static List<List<Vector2>> Outlines(HexTerrain terrain, ICollection<HexCoordinates> region) {
        var outlines = new List<List<Vector2>>();
        foreach (var loop in OutlineLoops(terrain, region)) {
            var outline = new List<Vector2>();
            foreach (var edge in loop) outline.Add(edge.start);
            outlines.Add(outline);
        }
        return outlines;
    }

    private struct OutlineEdge {
        public HexCoordinates tile;
        public Vector2 start;
        public Vector2 end;
    }

    private static List<List<OutlineEdge>> OutlineLoops(HexTerrain terrain, ICollection<HexCoordinates> region) {
        // Every outside edge, keyed by its start point.
        var edges = new Dictionary<Vector2Int, OutlineEdge>();
        foreach (var tile in region) {
            Vector2 centre = HexTerrain.Centre(tile.X, tile.Z);
            for (int side = 0; side < 6; side++) {
                // Only sides without a region neighbour are outline edges. Edges shared between
                // two region tiles cancel out.
                if (region.Contains(new HexCoordinates(tile.X + HexTerrain.neighborX[side], tile.Z + HexTerrain.neighborZ[side]))) continue;
                var edge = new OutlineEdge { tile = tile, start = Snap(centre + HexTerrain.Corner(side)), end = Snap(centre + HexTerrain.Corner(side + 1)) };
                // Each start point keys exactly one edge. If two outside edges start at the same
                // point, as where regions touch only at a corner, the later one overwrites the
                // earlier.
                edges[Key(edge.start)] = edge;
            }
        }
        var loops = new List<List<OutlineEdge>>();
        var used = new HashSet<Vector2Int>();
        foreach (var pair in edges) {
            if (used.Contains(pair.Key)) continue;
            var loop = new List<OutlineEdge>();
            Vector2Int point = pair.Key;
            // Each loop is followed from end to next start until it returns to a used point or
            // reaches a point with no edge. A region with holes yields one loop per boundary.
            while (!used.Contains(point) && edges.TryGetValue(point, out OutlineEdge edge)) {
                used.Add(point);
                loop.Add(edge);
                point = Key(edge.end);
            }
            loops.Add(loop);
        }
        return loops;
    }

    private static Vector2 Snap(Vector2 point) {
        return new Vector2(HexTerrain.Snap(point.x), HexTerrain.Snap(point.y));
    }

    /// <summary>The direction turned a quarter clockwise, pointing into the region from its outline.</summary>
    private static Vector2 Inward(Vector2 direction) {
        // This turns the direction a quarter clockwise, so for example (1,0) becomes (0,-1). It
        // points inward only when the loops run in the winding the corner order produces.
        return new Vector2(direction.y, -direction.x);
    }

    /// <summary>
    /// The outer and inner colours of a region's rim band: the outer one reaches <see cref="rimStrength"/> times the fill's
    /// opacity (capped at 1) once laid over the fill, the inner one is transparent.
    /// </summary>
    private static void RimColors(Color color, out Color outer, out Color inner) {
        float alpha = color.a;
        float whole = Mathf.Min(1f, alpha * rimStrength);
        // The outer alpha is chosen so that, blended over the fill, the total reaches the capped
        // strength: far = (whole − a)/(1 − a). For example, a fill of a=0.32 gives whole=0.8 and
        // far≈0.706. A near-opaque fill gets 0, which avoids dividing by zero.
        float far = alpha >= 0.999f ? 0f : Mathf.Clamp01((whole - alpha) / (1f - alpha));
        outer = new Color(color.r, color.g, color.b, far);
        inner = new Color(color.r, color.g, color.b, 0f);
    }

    /// <summary>The rim around a region: a band just inside each of its outline loops, fading to transparent towards the inside.</summary>
    private static void BuildRim(HexTerrain terrain, ICollection<HexCoordinates> region, Color color, MeshBuilder builder) {
        RimColors(color, out Color outer, out Color inner);
        foreach (var loop in OutlineLoops(terrain, region)) {
            var points = new List<Vector2>();
            foreach (var edge in loop) points.Add(edge.start);
            AddBand(points, (i, point) => {
                    HexCoordinates tile = loop[i].tile;
                    // Heights for the outer edge come from the tile that owns the edge, so the rim
                    // sits on that tile's own surface, not on its neighbour's.
                    return terrain.TileGroundHeight(tile.X, tile.Z, terrain.TileHeight(tile.X, tile.Z).Value, point - HexTerrain.Centre(tile.X, tile.Z));
                },
                point => terrain.GroundHeight(point.x, point.y),
                outer, inner, builder);
        }
    }

    /// <summary>
    /// A band along a closed loop of points, reaching <see cref="rimWidth"/> inward with mitred corners. The outer edge's
    /// heights come from <paramref name="edgeHeight"/>, the inner edge's from <paramref name="insideHeight"/> where it has
    /// one, else from the outer edge's.
    /// </summary>
    private static void AddBand(IList<Vector2> loop, Func<int, Vector2, float> edgeHeight, Func<Vector2, float?> insideHeight,
        Color outer, Color inner, MeshBuilder builder) {
        int n = loop.Count;
        const int bandSlices = 12;
        var insetPoints = new Vector2[n];
        for (int i = 0; i < n; i++) {
            Vector2 previous = Inward((loop[i] - loop[(i + n - 1) % n]).normalized);
            Vector2 next = Inward((loop[(i + 1) % n] - loop[i]).normalized);
            // Its bisector, lengthened so that both walls of the band are rimWidth deep wherever it turns.
            insetPoints[i] = loop[i] + (previous + next) * (rimWidth / (1f + Vector2.Dot(previous, next)));
        }
        for (int i = 0; i < n; i++) {
            Vector2 outside = loop[i]; Vector2 inside = insetPoints[i];
            Vector2 outsideAfter = loop[(i + 1) % n]; Vector2 insideAfter = insetPoints[(i + 1) % n];
            int low = builder.VertexCount;
            for (int slice = 0; slice <= bandSlices; slice++) {
                float t = (float)slice / bandSlices;
                Vector2 outerPoint = Vector2.Lerp(outside, outsideAfter, t);
                Vector2 innerPoint = Vector2.Lerp(inside, insideAfter, t);
                float outerHeight = edgeHeight(i, outerPoint);
                float? insideHeightHere = insideHeight(innerPoint);
                // Heights are halved to match the ground's vertical scale. The extra 0.004 puts
                // the rim above the fill so the two don't z-fight.
                builder.AddVertex(new Vector3(outerPoint.x, outerHeight * 0.5f + lift + 0.004f, outerPoint.y), outer);
                builder.AddVertex(new Vector3(innerPoint.x, (insideHeightHere ?? outerHeight) * 0.5f + lift + 0.004f, innerPoint.y), inner);
            }
            for (int slice = 0; slice < bandSlices; slice++) {
                int corner = low + slice * 2;
                // Vertices come in outer/inner pairs per slice, so each quad joins pair k to pair
                // k+1.
                builder.AddQuad(corner, corner + 2, corner + 3, corner + 1);
            }
        }
    }

    /// <summary>
    /// One of the cursor's pieces: a gridded fill over <paramref name="polygon"/> (offsets from the tile's centre, fanned from
    /// its first point) at the tile's ground height, with a rim along its outline, both onto <paramref name="builder"/>.
    /// </summary>
    public static void BuildPart(HexTerrain terrain, HexCoordinates tile, IList<Vector2> polygon, Color color, MeshBuilder builder) {
        int? heightValue = terrain.TileHeight(tile.X, tile.Z);
        if (heightValue == null) return;
        int height = heightValue.Value;
        Vector2 centre = HexTerrain.Centre(tile.X, tile.Z);
        Func<Vector2, float> ground = offset => terrain.TileGroundHeight(tile.X, tile.Z, height, offset);
        const int slices = 8;
        // The polygon is fanned from its first point, which is the centre for TileCursor.Part,
        // into triangles (0, i, i+1).
        for (int i = 1; i + 1 < polygon.Count; i++) {
            Vector2 corner = polygon[0], b = polygon[i], c = polygon[i + 1];
            int low = builder.VertexCount;
            // The gridded triangle, row by row off its first corner.
            for (int row = 0; row <= slices; row++) {
                // Row r holds slices−r+1 vertices, giving a triangular grid with 45 vertices when
                // slices is 8.
                for (int slice = 0; slice <= slices - row; slice++) {
                    Vector2 point = corner + (b - corner) * ((float)row / slices) + (c - corner) * ((float)slice / slices);
                    builder.AddVertex(HexMesh.GroundPoint(centre, point, ground(point)) + Vector3.up * lift, color);
                }
            }
            for (int row = 0; row < slices; row++) {
                for (int slice = 0; slice < slices - row; slice++) {
                    int vertex = low + MeshBuilder.TriangleGridRowStart(row, slices) + slice;
                    int next = low + MeshBuilder.TriangleGridRowStart(row + 1, slices) + slice;
                    builder.AddTriangle(vertex, next, vertex + 1);
                    // The upper triangle is skipped on the last cell of each row, because that row
                    // has no vertex past the diagonal.
                    if (slice < slices - row - 1) builder.AddTriangle(next, next + 1, vertex + 1);
                }
            }
        }
        // Its rim, along the polygon's outline at the tile's ground height.
        RimColors(color, out Color rimOuter, out Color rimInner);
        var loop = new List<Vector2>();
        foreach (Vector2 offset in polygon) loop.Add(centre + offset);
        AddBand(loop,
            (i, point) => ground(point - centre),
            point => ground(point - centre),
            rimOuter, rimInner, builder);
    }

    private readonly Dictionary<Color, HashSet<HexCoordinates>> regions = new Dictionary<Color, HashSet<HexCoordinates>>();
    private readonly MeshBuilder builder = new MeshBuilder();
    private float shownSince = -1f;
    private float opacity = 1f;
    private Color flashColor = Color.white;
}
