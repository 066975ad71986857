using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Turns meta data into loaded art. Each meta names its art by Resources paths: abilities through
/// <c>AbilityMeta.Get</c> ("modelPath", "particlePath", "particleDissipatePath"), effects by the
/// field "adjustmentParticlePath", tooltips by <see cref="TooltipMeta.iconPath"/>, and unit looks by
/// the fields "maleModelPath", "femaleModelPath", "maleSpritesPath", "femaleSpritesPath" (prefabs
/// carrying a SpritesHolder). A meta without the path, or a path with nothing behind it, gives null, except for
/// unit looks, which every unit needs: those fall back to <see cref="DEFAULT_MODEL"/> and <see cref="DEFAULT_SPRITES"/>. Loads are cached.
/// </summary>
public static class MetaVisuals
{
    public const string DEFAULT_MODEL = "Prefab/Models/Unit";
    public const string DEFAULT_SPRITES = "Prefab/Sprites/Unit";

    private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    /// <summary>The prefab at a Resources path; null for a null or empty path.</summary>
    public static GameObject Prefab(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        GameObject prefab;
        if (!prefabs.TryGetValue(path, out prefab) || prefab == null)
        {
            prefab = Resources.Load(path) as GameObject;
            prefabs[path] = prefab;
        }
        return prefab;
    }

    public static GameObject Model(AbilityMeta am)
    {
        return am == null ? null : Prefab(am.Get("modelPath") as string);
    }

    public static GameObject Particle(AbilityMeta am)
    {
        return am == null ? null : Prefab(am.Get("particlePath") as string);
    }

    public static GameObject ParticleDissipate(AbilityMeta am)
    {
        return am == null ? null : Prefab(am.Get("particleDissipatePath") as string);
    }

    public static GameObject AdjustmentParticle(EffectMeta em)
    {
        return Prefab(PathField(em, "adjustmentParticlePath"));
    }

    public static Sprite TooltipIcon(TooltipMeta meta)
    {
        return meta == null ? null : LoadSprite(meta.iconPath);
    }

    public static Sprite EffectIcon(EffectMeta em)
    {
        return TooltipIcon(em);
    }

    public static GameObject MaleModel(UnitMeta unitMeta)
    {
        return Prefab(PathField(unitMeta, "maleModelPath")) ?? Prefab(DEFAULT_MODEL);
    }

    public static GameObject FemaleModel(UnitMeta unitMeta)
    {
        return Prefab(PathField(unitMeta, "femaleModelPath")) ?? Prefab(DEFAULT_MODEL);
    }

    public static SpritesHolder MaleSprites(UnitMeta unitMeta)
    {
        return Sheet(PathField(unitMeta, "maleSpritesPath")) ?? Sheet(DEFAULT_SPRITES);
    }

    public static SpritesHolder FemaleSprites(UnitMeta unitMeta)
    {
        return Sheet(PathField(unitMeta, "femaleSpritesPath")) ?? Sheet(DEFAULT_SPRITES);
    }

    private static Sprite LoadSprite(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Sprite sprite;
        if (!sprites.TryGetValue(path, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(path);
            sprites[path] = sprite;
        }
        return sprite;
    }

    /// <summary>The SpritesHolder on the prefab at a Resources path, or null.</summary>
    private static SpritesHolder Sheet(string path)
    {
        GameObject prefab = Prefab(path);
        return prefab == null ? null : prefab.GetComponent<SpritesHolder>();
    }

    /// <summary>The string field or property of that name on the meta, or null.</summary>
    private static string PathField(object meta, string name)
    {
        if (meta == null)
        {
            return null;
        }
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        FieldInfo field = meta.GetType().GetField(name, flags);
        if (field != null)
        {
            return field.GetValue(meta) as string;
        }
        PropertyInfo property = meta.GetType().GetProperty(name, flags);
        return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(meta, null) as string : null;
    }
}
