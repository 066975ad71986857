// Stand-in for Unity's RectTransform: the layout data of a UI object (anchors, pivot, size); no layout runs.
namespace UnityEngine
{
    /// <summary>
    /// Holds anchors, pivot, anchored position and size delta, copies them along with the base
    /// local data in CopyLocalFrom, and works out the offsets and rect from them on each read;
    /// nothing resizes or moves it, unlike Unity, where layout and canvases drive these values.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchoredPosition = Vector2.zero;
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        internal override void CopyLocalFrom(Transform other)
        {
            base.CopyLocalFrom(other);
            if (other is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
            }
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        // The lower-left corner relative to the anchors, as in Unity.
        public Vector2 offsetMin
        {
            get { return new Vector2(m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x, m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += new Vector2(offset.x * (1f - m_Pivot.x), offset.y * (1f - m_Pivot.y));
            }
        }

        // The upper-right corner relative to the anchors, as in Unity.
        public Vector2 offsetMax
        {
            get { return offsetMin + m_SizeDelta; }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += new Vector2(offset.x * m_Pivot.x, offset.y * m_Pivot.y);
            }
        }

        // Size is sizeDelta plus the anchors' share of the parent rect (the screen for a top rect).
        public Rect rect
        {
            get
            {
                Vector2 parentSize = m_Parent is RectTransform p
                    ? new Vector2(p.rect.width, p.rect.height)
                    : new Vector2(Screen.width, Screen.height);
                float width = m_SizeDelta.x + parentSize.x * (m_AnchorMax.x - m_AnchorMin.x);
                float height = m_SizeDelta.y + parentSize.y * (m_AnchorMax.y - m_AnchorMin.y);
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }
    }
}
