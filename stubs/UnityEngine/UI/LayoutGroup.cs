// Stands in for Unity's UnityEngine.UI.LayoutGroup: the base of the layout groups; lays nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }
}
