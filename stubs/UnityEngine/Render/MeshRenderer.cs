// Stands in for Unity's UnityEngine.MeshRenderer: draws the MeshFilter's mesh in Unity; here it only holds data.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
