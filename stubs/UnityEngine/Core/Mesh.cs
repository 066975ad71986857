// Stand-in for Unity's Mesh: keeps the vertices, triangles and channels written to it so they can be read back and hit by rays.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        internal int[] m_Triangles = new int[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private Vector2[] m_UV = new Vector2[0];
        private Vector2[] m_UV2 = new Vector2[0];
        private Bounds m_Bounds;

        public Mesh() { }

        public bool isReadable { get { return true; } }
        public int blendShapeCount { get { return 0; } }
        public int vertexCount { get { return m_Vertices.Length; } }
        /// <summary>
        /// There is always exactly one submesh here and the setter ignores its value; the submesh
        /// arguments of SetTriangles and GetTriangles are ignored too, while Unity keeps separate
        /// submeshes.
        /// </summary>
        public int subMeshCount { get { return 1; } set { } }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        // Getters hand out copies, as Unity's do.
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }

        // Indices past the vertices are refused with an error, as Unity does.
        public int[] triangles
        {
            get { return Copy(m_Triangles); }
            set
            {
                int[] t = Copy(value);
                foreach (int i in t)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Mesh.triangles: index " + i + " is out of bounds (" + m_Vertices.Length + " vertices) in mesh '" + name + "'.");
                        return;
                    }
                }
                if (m_Vertices.Length > 65535 && indexFormat == IndexFormat.UInt16)
                {
                    Debug.LogError("Mesh.triangles: mesh '" + name + "' has more than 65535 vertices with 16-bit indices.");
                    return;
                }
                m_Triangles = t;
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { tangents = inTangents.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        /// <summary>
        /// Only channels 0 and 1 are kept here, and any other channel is silently dropped; Unity
        /// keeps up to eight UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
        public void SetTriangles(List<int> triangles, int submesh) { this.triangles = triangles.ToArray(); }
        public int[] GetTriangles(int submesh) { return triangles; }

        public void Clear() { Clear(true); }

        /// <summary>
        /// The keepVertexLayout argument is ignored here, so every channel is emptied either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Bounds = default(Bounds);
        }

        // Each vertex gets the normalised sum of the faces that use it (front faces are clockwise).
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy.m_Vertices = Copy(m_Vertices);
            copy.m_Triangles = Copy(m_Triangles);
            copy.m_Normals = Copy(m_Normals);
            copy.m_Tangents = Copy(m_Tangents);
            copy.m_Colors = Copy(m_Colors);
            copy.m_UV = Copy(m_UV);
            copy.m_UV2 = Copy(m_UV2);
            return copy;
        }

        private static T[] Copy<T>(T[] source) { return source == null ? new T[0] : (T[])source.Clone(); }
    }
}
