using System.Collections.Generic;
using UnityEngine;

/// <summary>The fog of war laid over the ground: a dark overlay on every tile the player can't see.</summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class FogVeil : MonoBehaviour
{
    public static readonly Color fogColor = new Color(0f, 0f, 0f, 0.45f);

    /// <summary>The tiles under the veil.</summary>
    public readonly HashSet<HexCoordinates> hidden = new HashSet<HexCoordinates>();

    private Mesh mesh;
    private MeshRenderer veilRenderer;
    private readonly MeshBuilder builder = new MeshBuilder();

    /// <summary>Makes a new, empty veil under <paramref name="parent"/>.</summary>
    public static FogVeil Create(Transform parent)
    {
        var node = new GameObject("Fog Veil");
        node.transform.SetParent(parent, false);
        node.transform.position = Vector3.zero;
        node.transform.rotation = Quaternion.identity;
        return node.AddComponent<FogVeil>();
    }

    private void Awake()
    {
        mesh = new Mesh();
        mesh.name = "Fog Veil";
        GetComponent<MeshFilter>().sharedMesh = mesh;
        veilRenderer = GetComponent<MeshRenderer>();
        veilRenderer.sharedMaterial = TileHighlights.OverlayMaterial();
        veilRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        veilRenderer.receiveShadows = false;
        veilRenderer.enabled = false;
    }

    private void OnDestroy()
    {
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>Veils every one of <paramref name="allCells"/> that is not in <paramref name="visible"/>.</summary>
    public void Show(HexTerrain terrain, IEnumerable<HexCoordinates> allCells, HashSet<HexCoordinates> visible)
    {
        hidden.Clear();
        foreach (HexCoordinates cell in allCells)
        {
            if (!visible.Contains(cell))
            {
                hidden.Add(new HexCoordinates(cell.X, cell.Z));
            }
        }
        builder.Clear();
        if (terrain != null)
        {
            TileHighlights.Build(terrain, hidden, fogColor, builder);
        }
        builder.ApplyTo(mesh);
        veilRenderer.enabled = hidden.Count > 0;
    }

    /// <summary>Lifts the veil everywhere.</summary>
    public void Hide()
    {
        hidden.Clear();
        builder.Clear();
        builder.ApplyTo(mesh);
        veilRenderer.enabled = false;
    }
}
