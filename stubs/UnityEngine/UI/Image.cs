// Stands in for Unity's UnityEngine.UI.Image: holds its sprite; draws nothing.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
}
