// Stands in for Unity's UnityEngine.UI.InputField: holds the text and focus; raises onValueChanged and onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        // Only one field has the keyboard at a time, as with Unity's single selection.
        private static InputField focused;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        // The label child that shows the text; Unity copies the text into it.
        public Text textComponent;

        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == null) value = "";
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused { get { return focused == this; } }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (focused != null && focused != this) focused.DeactivateInputField();
            focused = this;
        }

        // Ends editing: the field loses focus and onEndEdit gets the text, as in Unity.
        public void DeactivateInputField()
        {
            if (!ReferenceEquals(focused, this)) return;
            focused = null;
            onEndEdit.Invoke(m_Text);
        }

        // Selecting an input field starts editing it.
        public override void Select() { ActivateInputField(); }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // For the host: the user focuses the field, types value and presses Return. Raises
        // onValueChanged (if the text changes) and onEndEdit; false when the field can't be edited.
        public bool SubmitText(string value)
        {
            ActivateInputField();
            if (!isFocused) return false;
            text = value;
            DeactivateInputField();
            return true;
        }
    }
}
