// Stand-in for Unity's Collider: something rays can hit.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        public bool enabled { get; set; } = true;

        internal override void OnAttached() { s_All.Add(this); }

        internal static void Clear() { s_All.Clear(); }

        // The nearest hit of this collider along the ray within maxDistance.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || m_GameObject == null || !m_GameObject.activeInHierarchy) return false;
            return RaycastShape(ray, out hitInfo, maxDistance);
        }

        internal virtual bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }
}
