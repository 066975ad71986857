// Stands in for Unity's UnityEngine.Canvas; draws nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }
}
