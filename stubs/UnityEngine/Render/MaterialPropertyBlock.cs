// Stands in for Unity's UnityEngine.MaterialPropertyBlock: per-renderer property overrides.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public bool isEmpty { get { return floats.Count == 0 && colors.Count == 0; } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color v) ? v : default(Color); }

        public void Clear()
        {
            floats.Clear();
            colors.Clear();
        }

        /// <summary>
        /// Internal, outside the public API: Renderer uses Copy and CopyFrom so that setting or
        /// reading its block copies the values, as Unity does.
        /// </summary>
        internal MaterialPropertyBlock Copy()
        {
            var copy = new MaterialPropertyBlock();
            copy.CopyFrom(this);
            return copy;
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            Clear();
            if (source == null) return;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
        }
    }
}
