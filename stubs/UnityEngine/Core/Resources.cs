// Stand-in for Unity's Resources: Load returns what the host registered under a path, a blank placeholder for art, or null.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        // Art that has no content here: asked for by type, a blank one is handed out.
        private static readonly HashSet<string> s_ArtTypes = new HashSet<string> { "Sprite", "Material", "Shader", "Texture", "Texture2D", "AudioClip" };

        // For the host: a GameObject becomes a prefab template (outside the scene, cloned by Instantiate).
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) PlayerLoop.MakeTemplate(go);
            s_Registered[Normalize(path)] = asset;
        }

        public static Object Load(string path)
        {
            return s_Registered.TryGetValue(Normalize(path), out Object asset) && asset != null ? asset : null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            if (asset != null)
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                return null;
            }
            // When nothing is registered under the path and the type is a concrete Sprite,
            // Material, Shader, Texture, Texture2D or AudioClip (or derives from one), this stub
            // returns a blank object kept per type and path and named after the last path segment,
            // so "UI/Icons/gem" gives a blank named "gem"; Unity returns null for an asset that is
            // not found.
            if (!IsArt(systemTypeInstance)) return null;
            string key = systemTypeInstance.FullName + ":" + Normalize(path);
            if (!s_Placeholders.TryGetValue(key, out Object placeholder) || placeholder == null)
            {
                placeholder = Blank(systemTypeInstance);
                placeholder.name = Normalize(path).Substring(Normalize(path).LastIndexOf('/') + 1);
                s_Placeholders[key] = placeholder;
            }
            return placeholder;
        }

        private static bool IsArt(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                if (t.Namespace == "UnityEngine" && s_ArtTypes.Contains(t.Name)) return !type.IsAbstract;
            return false;
        }

        private static Object Blank(Type type)
        {
            try { return (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return (Object)RuntimeHelpers.GetUninitializedObject(type); }
        }

        private static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        internal static void Clear()
        {
            s_Registered.Clear();
            s_Placeholders.Clear();
        }
    }
}
