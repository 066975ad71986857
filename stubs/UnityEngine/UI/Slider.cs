// Stands in for Unity's UnityEngine.UI.Slider: holds a clamped value and raises onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Unlike Unity, whose setters reclamp the value, a new range leaves it as stored.
        /// </summary>
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        private float m_Value;

        public float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
