// Stands in for Unity's UnityEngine.UI.Selectable: the interactable flag, tints and pointer hooks of a control.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public virtual bool IsInteractable() { return interactable; }

        public virtual void Select() { }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }
}
