// Stands in for Unity's UnityEngine.CanvasRenderer: holds the alpha a UI element is drawn with.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public void SetAlpha(float alpha) { this.alpha = alpha; }

        public float GetAlpha() { return alpha; }
    }
}
