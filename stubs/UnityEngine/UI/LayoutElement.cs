// Stands in for Unity's UnityEngine.UI.LayoutElement: per-element layout settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
    }
}
