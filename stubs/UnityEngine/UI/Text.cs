// Stands in for Unity's UnityEngine.UI.Text (with UnityEngine's TextAnchor and wrap modes): holds the text and its settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        private string m_Text = "";

        // As in Unity, null is stored as the empty string.
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
    }
}
