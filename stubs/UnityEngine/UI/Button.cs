// Stands in for Unity's UnityEngine.UI.Button: runs onClick when clicked while active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Click();
        }

        // For the host: a user's click. Like Unity's, it does nothing on an inactive or
        // non-interactable button.
        public void Click()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }
}
