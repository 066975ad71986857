// Stands in for Unity's UnityEngine.EventSystems.PointerEventData; the host fills it when it drives pointer events.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public Vector2 position;
        public InputButton button = InputButton.Left;
        public int clickCount = 1;
    }
}
