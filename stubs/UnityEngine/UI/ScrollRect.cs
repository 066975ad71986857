// Stands in for Unity's UnityEngine.UI.ScrollRect: holds the scroll position (no content is measured).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;

        // With a scrollbar the position is the scrollbar's value, so moving either moves both.
        public Scrollbar verticalScrollbar;

        private float m_VerticalPosition;

        public float verticalNormalizedPosition
        {
            get { return verticalScrollbar != null ? verticalScrollbar.value : m_VerticalPosition; }
            set
            {
                m_VerticalPosition = value;
                if (verticalScrollbar != null) verticalScrollbar.value = value;
            }
        }
    }
}
