// Stands in for Unity's UnityEngine.UI.Toggle: holds isOn and raises onValueChanged when it changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Click();
        }

        // For the host: a user's click flips isOn, only while active and interactable.
        public void Click()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }
}
