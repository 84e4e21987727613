/*
 * Keeps a TMP input field and a bound string value in step, and exposes that value and its digits
 * as an integer to data bindings. Ending an edit copies the field text into value. That reparses
 * intValue and raises onValueChanged only when the text really changed. While the field is
 * unfocused, Update writes value back into it. When a numerical field gains focus, the shown text
 * is cut down to its digits.
 */
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using System;
using System.Text;

namespace ProjectAutomata
{
    [RequireComponent(typeof(TMP_InputField))]
    public class InputFieldBindingHelper : DataBinding
    {
        /// <summary>
        /// Reused buffer for CleanUpNumericalValue, so stripping a string does not create a new
        /// builder each call.
        /// </summary>
        private StringBuilder _numericalString = new StringBuilder(100);

        public bool numerical;
        public UnityEvent onValueChanged;

        private TMP_InputField _inputField;
        private bool _prevFrameEditing;
        private string _value;

        public string value
        {
            get { return _value; }
            set
            {
                // Ordinal comparison means that submitting identical text changes nothing and
                // raises no event.
                if (!string.Equals(_value, value, StringComparison.Ordinal))
                {
                    _value = value;
                    // Only the digits are parsed, so "1,250" gives 1250 and "-5" gives 5. Text
                    // with no digits gives 0, and so do more digits than an int holds, such as
                    // "99999999999".
                    intValue = int.TryParse(CleanUpNumericalValue(value), out int parsed) ? parsed : 0;
                    onValueChanged.Invoke();
                }
            }
        }

        public int intValue { get; private set; }

        private void Awake()
        {
            _inputField = GetComponent<TMP_InputField>();
            _inputField.onEndEdit.AddListener(OnEndEdit);
        }

        private void OnDestroy()
        {
            if (_inputField != null)
            {
                _inputField.onEndEdit.RemoveListener(OnEndEdit);
            }
        }

        private void OnEndEdit(string inputFieldValue)
        {
            value = inputFieldValue;
        }

        private string CleanUpNumericalValue(string str)
        {
            _numericalString.Clear();

            // A null string counts as empty and yields "".
            foreach (char c in str ?? string.Empty)
            {
                if (c >= '0' && c <= '9')
                {
                    _numericalString.Append(c);
                }
            }

            return _numericalString.ToString();
        }

        private void Update()
        {
            bool editing = _inputField.isFocused;

            if (!editing)
            {
                // While unfocused, the field always shows value, replacing text changed by other
                // means. SetTextWithoutNotify does not raise the field's value-changed event.
                if (!string.Equals(_inputField.text, value, StringComparison.Ordinal))
                {
                    _inputField.SetTextWithoutNotify(value);
                }
            }
            else if (numerical && _prevFrameEditing != editing)
            {
                // Runs only on the frame focus is gained, when editing is true and was false last
                // frame. After that the user's typing is left alone until editing ends.
                _inputField.SetTextWithoutNotify(CleanUpNumericalValue(value));
            }

            _prevFrameEditing = editing;
        }

        /// <summary>
        /// Data bindings target this component itself, described by its runtime type.
        /// </summary>
        public override SerializableType targetType => ReflectionSerializableCache<Type, SerializableType>.Get(GetType());
        public override string dataBindingName => GetType().Name;
        protected override object targetObject => this;
    }
}
