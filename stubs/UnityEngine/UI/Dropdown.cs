// Stands in for Unity's UnityEngine.UI.Dropdown: holds the options and the chosen index; raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's, it is not an IPointerClickHandler and has no list to show, so a click
    /// changes nothing; only the value property picks an option.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // The caption that shows the chosen option.
        public Text captionText;
        public Image captionImage;

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        // As in Unity: ignored while there are no options; clamped to the options; raises
        // onValueChanged only on a change.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }
    }
}
