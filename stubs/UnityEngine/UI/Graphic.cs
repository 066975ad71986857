// Stands in for Unity's UnityEngine.UI.Graphic: a UI element's colour and raycast flag; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual bool raycastTarget { get; set; } = true;
    }
}
