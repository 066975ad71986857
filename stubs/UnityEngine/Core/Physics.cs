// Stand-in for Unity's Physics: ray casts against the active colliders (no simulation).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Ray casts test every collider in Collider.s_All, first pruning destroyed ones from that
    /// shared list, and Raycast keeps the nearest hit that RaycastAll returns.
    /// </summary>
    public static class Physics
    {
        // One hit per collider, the nearest, in no particular order (as in Unity).
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            foreach (Collider c in Collider.s_All.ToArray())
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray) { return Raycast(ray, out RaycastHit hit, float.PositiveInfinity); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance))
            {
                if (!any || hit.distance < hitInfo.distance) hitInfo = hit;
                any = true;
            }
            return any;
        }
    }
}
