using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shared unit looks: shells, shaders, and the marker icon.</summary>
public static class UnitLooks
{
    private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

    /// <summary>
    /// Loaded from Resources/Shaders and cached; a missing shader falls back to
    /// Sprites/Default.
    /// </summary>
    public static Shader LoadShader(string name)
    {
        // A cached entry that has since been destroyed is loaded again.
        if (!shaders.TryGetValue(name, out var shader) || shader == null)
        {
            shader = Resources.Load<Shader>("Shaders/" + name);
            if (shader == null)
                shader = Shader.Find("Sprites/Default");
            // The fallback shader is cached under the requested name, so a missing shader is
            // looked up only once.
            shaders[name] = shader;
        }
        return shader;
    }

    /// <summary>Outline copies of meshes, cached by their source mesh.</summary>
    private static readonly Dictionary<Mesh, Mesh> outlineMeshes = new Dictionary<Mesh, Mesh>();

    /// <summary>
    /// A copy of the mesh whose tangents hold the normals averaged over every
    /// vertex at the same position, so a shell pushed along them stays closed
    /// at hard edges. Unreadable meshes, and meshes whose normals don't match
    /// their vertices, come back unchanged.
    /// </summary>
    private static Mesh OutlineMesh(Mesh mesh)
    {
        if (mesh == null || !mesh.isReadable)
            return mesh;
        // Cached copies are kept for the program's life and reused across units sharing a mesh.
        if (outlineMeshes.TryGetValue(mesh, out var cached) && cached != null)
            return cached;

        var vertices = mesh.vertices;
        var normals = mesh.normals;
        if (normals.Length != vertices.Length)
            return mesh;

        var sums = new Dictionary<Vector3, Vector3>();
        var welds = new Vector3[vertices.Length];
        for (var i = 0; i < vertices.Length; i++)
        {
            var v = vertices[i];
            // Positions are rounded to 1/10000 so vertices split at hard edges fall into one weld
            // group.
            welds[i] = new Vector3(Mathf.Round(v.x * 10000), Mathf.Round(v.y * 10000), Mathf.Round(v.z * 10000));
            sums.TryGetValue(welds[i], out var sum);
            sums[welds[i]] = sum + normals[i];
        }

        var tangents = new Vector4[vertices.Length];
        for (var i = 0; i < vertices.Length; i++)
        {
            var smooth = sums[welds[i]].normalized;
            // Opposite normals can cancel to zero; such a vertex keeps its own normal.
            if (smooth == Vector3.zero)
                smooth = normals[i];
            // w = 1 only fills the tangent's fourth component; the shader reads the smoothed
            // normal from xyz.
            tangents[i] = new Vector4(smooth.x, smooth.y, smooth.z, 1);
        }

        var copy = UnityEngine.Object.Instantiate(mesh);
        copy.name = mesh.name + " (outline)";
        copy.tangents = tangents;
        outlineMeshes[mesh] = copy;
        return copy;
    }

    /// <summary>A dark color lifted toward white so it stays legible.</summary>
    public static Color Readable(Color color)
    {
        var bright = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        if (bright >= 0.5f)
            return color;
        // Example: a color with brightest channel 0.2 moves 0.5 of the way toward white; colors at
        // 0.5 or above are returned unchanged.
        return Color.Lerp(color, Color.white, 0.7f - bright);
    }

    /// <summary>
    /// The unit's mesh renderers under its Model child, or under the unit itself,
    /// with shadows turned off.
    /// </summary>
    private static List<Renderer> ModelRenderers(EntityManager unit)
    {
        var model = unit.transform.Find("Model");
        var renderers = new List<Renderer>();
        foreach (var renderer in (model != null ? model : unit.transform).GetComponentsInChildren<Renderer>(true))
        {
            if (!(renderer is SkinnedMeshRenderer) && !(renderer is MeshRenderer))
                continue;
            // Shells made here are not shelled again.
            if (renderer.GetComponent<ModelShell>() != null)
                continue;
            // Source renderers lose shadows too, since they now draw ghost or plan materials.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderers.Add(renderer);
        }
        return renderers;
    }

    /// <summary>
    /// The unit rendered as a ghost: its own renderers write depth only, and a
    /// shell over each draws a rim in the given color on the original textures.
    /// </summary>
    public static void Ghost(EntityManager unit, Color color, float phase)
    {
        var owned = new List<Material>();
        var depth = new Material(LoadShader("DepthOnly"));
        depth.name = "Ghost Depth";
        owned.Add(depth);

        foreach (var renderer in ModelRenderers(unit))
        {
            // Each material slot gets its own rim material so every slot keeps its own texture.
            var originals = renderer.sharedMaterials;
            var mine = new Material[originals.Length];
            var rims = new Material[originals.Length];
            for (var i = 0; i < originals.Length; i++)
            {
                var rim = new Material(LoadShader("GhostRim"));
                rim.name = "Ghost Rim";
                if (originals[i] != null && originals[i].HasProperty("_MainTex"))
                {
                    rim.mainTexture = originals[i].mainTexture;
                    rim.mainTextureScale = originals[i].mainTextureScale;
                    rim.mainTextureOffset = originals[i].mainTextureOffset;
                }
                rim.color = color;
                rim.SetFloat("_Phase", phase);
                owned.Add(rim);
                rims[i] = rim;
                // Every slot of the unit's own renderers draws the one shared depth material.
                mine[i] = depth;
            }
            renderer.sharedMaterials = mine;
            Shell(renderer, rims, owned);
            // Only the first shell holds the shared depth material; each later shell owns just its
            // own rims.
            owned = new List<Material>();
        }
    }

    /// <summary>
    /// One of a unit's moves, in her color: a faint fill on the unit's own
    /// renderers and an outline shell around them, both growing with strength.
    /// </summary>
    public static void Plan(EntityManager unit, Color teamColor, float strength)
    {
        // Dark team colors are lifted so the marks stay legible.
        var readable = Readable(teamColor);
        var brightened = Color.Lerp(readable, Color.white, 0.3f);
        var owned = new List<Material>();

        // One material pair shared by every renderer; the first shell owns it.
        var fill = new Material(LoadShader("PlanFill"));
        fill.name = "Plan Fill";
        fill.color = new Color(readable.r, readable.g, readable.b, 0.3f * strength);
        var outline = new Material(LoadShader("PlanOutline"));
        outline.name = "Plan Outline";
        outline.color = new Color(brightened.r, brightened.g, brightened.b,
            Mathf.Lerp(0.45f, 1f, strength));
        // The outline widens with strength.
        outline.SetFloat("_Width", Mathf.Lerp(2.2f, 3f, strength));
        owned.Add(fill);
        owned.Add(outline);

        foreach (var renderer in ModelRenderers(unit))
        {
            // A fill and an outline go in every slot, so the shell keeps the source's submesh
            // count.
            var slots = renderer.sharedMaterials.Length;
            var fills = new Material[slots];
            var rims = new Material[slots];
            for (var i = 0; i < slots; i++)
            {
                fills[i] = fill;
                rims[i] = outline;
            }
            renderer.sharedMaterials = fills;
            Shell(renderer, rims, owned, true);
            owned = null;
        }
    }

    private static void Shell(Renderer source, Material[] materials, List<Material> owned,
        bool outline = false)
    {
        var go = new GameObject(source.name + " (shell)");
        go.transform.SetParent(source.transform, false);

        // A clone of the skin or mesh filter as a child of the source; a skinned
        // clone shares the source's bones, so it follows the animation.
        Renderer shell;
        var copiedMesh = false;
        if (source is SkinnedMeshRenderer skinned)
        {
            var clone = go.AddComponent<SkinnedMeshRenderer>();
            clone.sharedMesh = outline ? OutlineMesh(skinned.sharedMesh) : skinned.sharedMesh;
            // Reference compare: true only when OutlineMesh returned a new smoothed copy.
            copiedMesh = clone.sharedMesh != skinned.sharedMesh;
            // Sharing bones makes the clone deform with the source's animation.
            clone.bones = skinned.bones;
            clone.rootBone = skinned.rootBone;
            clone.localBounds = skinned.localBounds;
            clone.updateWhenOffscreen = skinned.updateWhenOffscreen;
            clone.quality = skinned.quality;
            if (skinned.sharedMesh != null)
                for (var i = 0; i < skinned.sharedMesh.blendShapeCount; i++)
                    clone.SetBlendShapeWeight(i, skinned.GetBlendShapeWeight(i));
            shell = clone;
        }
        else
        {
            var filter = source.GetComponent<MeshFilter>();
            var mesh = filter != null ? filter.sharedMesh : null;
            go.AddComponent<MeshFilter>().sharedMesh = outline ? OutlineMesh(mesh) : mesh;
            // OutlineMesh is called again here; the cache returns the same copy for the same mesh.
            copiedMesh = outline && OutlineMesh(mesh) != mesh;
            shell = go.AddComponent<MeshRenderer>();
        }

        shell.sharedMaterials = materials;
        // An outline copy tells the shader through _SmoothNormals to push
        // along the smoothed normals kept in its tangents.
        if (copiedMesh)
        {
            var block = new MaterialPropertyBlock();
            block.SetFloat("_SmoothNormals", 1f);
            shell.SetPropertyBlock(block);
        }
        shell.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        shell.receiveShadows = false;

        // ModelShell links the shell to its source; ModelRenderers skips renderers carrying it, so
        // shells are not shelled twice.
        var link = go.AddComponent<ModelShell>();
        link.source = source;
        link.owned = owned;
    }

    private static Sprite ghostIcon;

    /// <summary>The ghost marker's icon: a white ghost shape on transparent, baked once.</summary>
    public static Sprite GhostIcon()
    {
        if (ghostIcon != null)
            return ghostIcon;

        const int size = 64;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.name = "Ghost Icon";
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;

        var pixels = new Color32[size * size];
        const int samples = 4;
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                // Supersampled coverage so the wavy hem isn't staircased.
                var inside = 0;
                for (var sy = 0; sy < samples; sy++)
                {
                    for (var sx = 0; sx < samples; sx++)
                    {
                        // Sample centres mapped to -1..1 across the icon: 4x4 per pixel gives 16
                        // levels of coverage.
                        var u = ((x + (sx + 0.5f) / samples) / size) * 2f - 1f;
                        var v = ((y + (sy + 0.5f) / samples) / size) * 2f - 1f;
                        if (InGhostIcon(u, v))
                            inside++;
                    }
                }
                // Alpha is the share of samples inside, 0..255, with the colour always white.
                pixels[y * size + x] = new Color32(255, 255, 255, (byte) (255 * inside / (samples * samples)));
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();

        // 100 pixels per unit makes the 64-pixel icon 0.64 units wide, pivoted at its centre.
        ghostIcon = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        ghostIcon.name = "Ghost Icon";
        return ghostIcon;
    }

    private static bool InGhostIcon(float u, float v)
    {
        // Dome over a hem that dips four ways.
        var head = v >= 0.2f && u * u + (v - 0.2f) * (v - 0.2f) <= 0.3844f;
        // Three hem waves across the body width of 1.24, running from 0 to 1 within each wave.
        var wave = UnityEngine.Mathf.Repeat((u + 0.62f) / 1.24f * 3f, 1f);
        // The hem dips from -0.6 down to -0.8 in the middle of each wave.
        var hem = -0.6f - 0.2f * UnityEngine.Mathf.Sin(UnityEngine.Mathf.PI * wave);
        var body = UnityEngine.Mathf.Abs(u) <= 0.62f && v < 0.2f && v >= hem;
        if (!head && !body)
            return false;

        // Eyes.
        for (var side = -1; side <= 1; side += 2)
        {
            // Eyes are ellipses 0.1 wide and 0.15 tall at u = +/-0.22, v = 0.2, cut out as
            // transparent.
            var ex = (u - side * 0.22f) / 0.1f;
            var ey = (v - 0.2f) / 0.15f;
            if (ex * ex + ey * ey <= 1f)
                return false;
        }
        return true;
    }
}
