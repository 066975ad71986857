using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects vertices, colours, normals and triangles and writes them into a Mesh. Normals are
/// the caller's to add, one per vertex; they are written only when there is one for every vertex.
/// </summary>
public class MeshBuilder
{
    public readonly List<Vector3> vertices = new List<Vector3>();
    public readonly List<Vector3> normals = new List<Vector3>();
    public readonly List<Color> colors = new List<Color>();
    public readonly List<int> triangles = new List<int>();

    public int VertexCount { get { return vertices.Count; } }

    /// <summary>
    /// The index of the first vertex of row <paramref name="row"/> of a triangular grid whose row r
    /// holds slices - r + 1 vertices.
    /// </summary>
    public static int TriangleGridRowStart(int row, int slices)
    {
        return row * (slices + 1) - row * (row - 1) / 2;
    }

    public void Clear()
    {
        vertices.Clear();
        normals.Clear();
        colors.Clear();
        triangles.Clear();
    }

    /// <summary>Adds a vertex (without a normal) and returns its index.</summary>
    public int AddVertex(Vector3 position, Color color)
    {
        vertices.Add(position);
        colors.Add(color);
        return vertices.Count - 1;
    }

    public void AddTriangle(int a, int b, int c)
    {
        triangles.Add(a);
        triangles.Add(b);
        triangles.Add(c);
    }

    /// <summary>The quad a-b-c-d as the triangles (a, b, c) and (a, c, d).</summary>
    public void AddQuad(int a, int b, int c, int d)
    {
        AddTriangle(a, b, c);
        AddTriangle(a, c, d);
    }

    /// <summary>Replaces the mesh's contents with what has been built.</summary>
    public void ApplyTo(Mesh mesh)
    {
        mesh.Clear();
        mesh.indexFormat = vertices.Count > 65535
            ? UnityEngine.Rendering.IndexFormat.UInt32
            : UnityEngine.Rendering.IndexFormat.UInt16;
        mesh.vertices = vertices.ToArray();
        mesh.colors = colors.ToArray();
        if (normals.Count == vertices.Count)
        {
            mesh.normals = normals.ToArray();
        }
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }
}
