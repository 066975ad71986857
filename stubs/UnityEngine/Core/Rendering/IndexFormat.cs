// Stand-in for Unity's UnityEngine.Rendering.IndexFormat: the index size of a Mesh.
namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
