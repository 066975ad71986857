// Stands in for Unity's UnityEngine.UI.Outline: a Shadow drawn on four sides.
namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
    }
}
