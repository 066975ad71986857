// Stands in for Unity's UnityEngine.UI.VerticalLayoutGroup; no layout is computed.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : LayoutGroup
    {
        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical() { }
    }
}
