// Stand-in for Unity's MeshCollider: rays hit the triangles of its mesh (either face).
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Mesh mesh = sharedMesh;
            if (mesh == null) return false;
            Vector3[] v = mesh.m_Vertices;
            int[] tris = mesh.m_Triangles;
            // The ray in the mesh's own space: its parameter there is still the world distance.
            Transform t = transform;
            Vector3 origin = t.InverseTransformPoint(ray.origin);
            Vector3 dir = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float best = float.PositiveInfinity;
            int bestTriangle = -1;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                // Back faces are hit too; Unity's raycasts skip the back faces of a mesh collider
                // unless Physics.queriesHitBackfaces is set.
                float d = Intersect(origin, dir, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]]);
                if (d >= 0f && d < best) { best = d; bestTriangle = i / 3; }
            }
            if (bestTriangle < 0 || best > maxDistance) return false;
            int k = bestTriangle * 3;
            Vector3 n = Vector3.Cross(v[tris[k + 1]] - v[tris[k]], v[tris[k + 2]] - v[tris[k]]);
            hitInfo = new RaycastHit
            {
                point = ray.origin + ray.direction * best,
                normal = t.TransformDirection(n).normalized,
                distance = best,
                triangleIndex = bestTriangle,
                collider = this
            };
            return true;
        }

        // Möller-Trumbore: the ray parameter of the hit, or -1.
        private static float Intersect(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (det > -1e-9f && det < 1e-9f) return -1f;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return -1f;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(d, q) * inv;
            if (w < 0f || u + w > 1f) return -1f;
            return Vector3.Dot(e2, q) * inv;
        }
    }
}
