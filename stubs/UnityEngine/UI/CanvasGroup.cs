// Stands in for Unity's UnityEngine.CanvasGroup: holds the group's alpha.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
