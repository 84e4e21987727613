using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// A horizontal slider for a value between min and max, snapped to stepSize, shown as a fill
    /// and a percentage text. Pressing or dragging across it picks the value from the pointer.
    /// Every change of the value, by code or by the pointer, is reported through OnValueChanged,
    /// except that with ignoreDrag set the pointer's changes are reported once, on release.
    /// </summary>
    public class FloatSlider : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [Serializable]
        public class ValueChangedEvent : UnityEvent<double>
        {
        }

        public float min;
        public float max = 1f;

        /// <summary>
        /// Zero or less leaves the value unsnapped.
        /// </summary>
        public float stepSize;

        /// <summary>
        /// When set, the text shows where the value lies between min and max, from 0% to 100%;
        /// otherwise it shows the value itself as a percentage, so 1.5 reads 150%.
        /// </summary>
        public bool remapText01;

        public bool ignoreDrag;

        [Header("UI Refs")]
        public Image fill;
        public TextMeshProUGUI valueText;

        public ValueChangedEvent OnValueChanged = new ValueChangedEvent();

        private double _value;
        private double _valueOnPointerDown;

        public double value
        {
            get => _value;
            set => SetValue(value, true);
        }

        /// <summary>
        /// Clamps to min..max and snaps to the nearest step counted from min, e.g. 0.37 with
        /// steps of 0.25 from 0 gives 0.25. Nothing is reported when the result is unchanged.
        /// </summary>
        private void SetValue(double newValue, bool notify)
        {
            newValue = Math.Max(min, Math.Min(max, newValue));
            if (stepSize > 0f)
            {
                newValue = Math.Min(max, min + Math.Round((newValue - min) / stepSize) * stepSize);
            }

            bool changed = newValue != _value;
            _value = newValue;
            UpdateVisuals();

            if (changed && notify)
            {
                OnValueChanged.Invoke(_value);
            }
        }

        private void UpdateVisuals()
        {
            float normalized = max > min ? (float)((_value - min) / (max - min)) : 0f;
            if (fill)
            {
                fill.fillAmount = normalized;
            }
            if (valueText)
            {
                double percent = remapText01 ? normalized : _value;
                valueText.text = Math.Round(percent * 100.0) + "%";
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _valueOnPointerDown = _value;
            SetFromPointer(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            SetFromPointer(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (ignoreDrag && _value != _valueOnPointerDown)
            {
                OnValueChanged.Invoke(_value);
            }
        }

        /// <summary>
        /// The left edge of the slider is min and the right edge max.
        /// </summary>
        private void SetFromPointer(PointerEventData eventData)
        {
            var rectTransform = (RectTransform)transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out var localPoint);
            float t = Mathf.InverseLerp(rectTransform.rect.xMin, rectTransform.rect.xMax, localPoint.x);
            SetValue(min + t * (max - min), !ignoreDrag);
        }
    }
}
