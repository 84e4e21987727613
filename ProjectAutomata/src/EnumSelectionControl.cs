using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Picks one of enumValues with previous and next buttons, showing the chosen text and one dot
    /// per value with the chosen one highlighted. The value is the chosen index; only the
    /// player's choices are reported through onSelectionChanged.
    /// </summary>
    public class EnumSelectionControl : MonoBehaviour
    {
        public TextMeshProUGUI valueText;

        [Header("Dots")]
        public Transform dotsParent;
        public Image dotPrefab;
        public Color dotColor = Color.grey;
        public Color selectedDotColor = Color.white;

        public string[] enumValues = new string[0];

        public event Action<int> onSelectionChanged;

        private readonly List<Image> _dots = new List<Image>();
        private int _value;

        /// <summary>
        /// Values outside the list are clamped to it.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                _value = Mathf.Clamp(value, 0, Mathf.Max(0, enumValues.Length - 1));
                UpdateVisuals();
            }
        }

        /// <summary>
        /// Wraps from the last value to the first.
        /// </summary>
        public void Next()
        {
            Select(_value + 1);
        }

        /// <summary>
        /// Wraps from the first value to the last.
        /// </summary>
        public void Previous()
        {
            Select(_value - 1);
        }

        private void Select(int index)
        {
            if (enumValues.Length == 0)
                return;

            _value = (index % enumValues.Length + enumValues.Length) % enumValues.Length;
            UpdateVisuals();
            onSelectionChanged?.Invoke(_value);
        }

        /// <summary>
        /// Rebuilds the dots after enumValues changed, one per value.
        /// </summary>
        public void InitDots()
        {
            foreach (var dot in _dots)
            {
                if (dot)
                    Destroy(dot.gameObject);
            }
            _dots.Clear();

            if (dotPrefab && dotsParent)
            {
                for (int i = 0; i < enumValues.Length; i++)
                {
                    var dot = Instantiate(dotPrefab, dotsParent);
                    dot.gameObject.SetActive(true);
                    _dots.Add(dot);
                }
            }

            value = _value;
        }

        private void UpdateVisuals()
        {
            if (valueText)
            {
                valueText.text = _value < enumValues.Length ? enumValues[_value] : string.Empty;
            }

            for (int i = 0; i < _dots.Count; i++)
            {
                _dots[i].color = i == _value ? selectedDotColor : dotColor;
            }
        }
    }
}
