/*
 * Mirrors list elements into a Unity UI Dropdown. For each element the base list leaf adds, a text
 * entry and a matching object entry are appended, and the dropdown's options are rebuilt from the
 * text list after every add or remove. OnValueChanged takes a dropdown option index and stores the
 * object behind it in selectedObject, which DataBindingDropdownSelectedRoot exposes as a binding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    public class DataBindingDropdownLeaf : DataBindingListLeafBase
    {
        public Dropdown dropdownTarget;
        /// <summary>
        /// options and objects stay index-aligned, so dropdown option i stands for objects[i].
        /// </summary>
        private List<string> options;
        private List<object> objects;
        public object selectedObject;
        public bool nullValue;

        public override void Awake()
        {
            base.Awake();
            options = new List<string>();
            objects = new List<object>();

            // A blank first option stands for null and shifts every element's option index up by
            // one.
            if (nullValue)
            {
                options.Add("");
                objects.Add(null);
            }
        }

        public void OnValueChanged(int i)
        {
            try
            {
                // An index outside the object list is logged and clears the selection to null.
                selectedObject = objects[i];
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
                selectedObject = null;
            }
        }

        protected override object CreateRepresentationForElement(object element)
        {
            // The option text doubles as the representation handed back to DestroyRepresentation.
            // A null element is shown as "NULL".
            var key = element == null ? "NULL" : element.ToString();
            options.Add(key);
            objects.Add(element);
            RewriteOptions();

            return key;
        }

        protected override void DestroyRepresentation(object representation)
        {
            var option = new Dropdown.OptionData((string) representation);
            // The object is removed first, while the text's index still points at it. With two
            // elements whose text matches, the first matching pair goes.
            objects.RemoveAt(options.IndexOf(option.text));
            options.Remove(option.text);
            RewriteOptions();
        }

        private void RewriteOptions()
        {
            dropdownTarget.ClearOptions();
            dropdownTarget.AddOptions(options);
        }

        protected override void Reorder()
        {
        }

    }
}
