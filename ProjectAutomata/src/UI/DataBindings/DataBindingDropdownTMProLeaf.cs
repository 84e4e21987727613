/*
 * Does the same mirroring as the Unity UI dropdown leaf, but for a TextMeshPro TMP_Dropdown.
 * Elements become text options with a parallel object list, the dropdown is rebuilt on each add or
 * remove, and OnValueChanged turns a picked index into selectedObject.
 * CreateOptionsAndObjectsLists creates the lists lazily, so they exist whether Awake or the first
 * element add runs first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    public class DataBindingDropdownTMProLeaf : DataBindingListLeafBase
    {
        public TMP_Dropdown dropdownTarget;
        private List<string> options;
        private List<object> objects;
        public object selectedObject;
        public bool nullValue;

        public override void Awake()
        {
            // The lists are built before base.Awake, so any first update it runs can add elements
            // into them.
            CreateOptionsAndObjectsLists();
            base.Awake();
        }

        private void CreateOptionsAndObjectsLists()
        {
            // Each list is created only while null, so a second call keeps existing entries. With
            // nullValue set, the blank option and the null object both land at index 0, keeping
            // the lists aligned.
            if (options == null)
            {
                options = new List<string>();
                if (nullValue)
                {
                    options.Add("");
                }
            }

            if (objects == null)
            {
                objects = new List<object>();
                if (nullValue)
                {
                    objects.Add(null);
                }
            }
        }

        public void OnValueChanged(int i)
        {
            try
            {
                // An index outside the object list is logged and clears the selection to null.
                selectedObject = objects[i];
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                selectedObject = null;
            }
        }

        protected override object CreateRepresentationForElement(object element)
        {
            var key = element == null ? "NULL" : element.ToString();
            if (options == null || objects == null)
            {
                // bug fix: Sometimes awake never gets called, for some reason!
                CreateOptionsAndObjectsLists();
            }

            options.Add(key);
            objects.Add(element);
            RewriteOptions();

            return key;
        }

        protected override void DestroyRepresentation(object representation)
        {
            // Dropdown.OptionData only carries the text here. The first option with this text
            // decides which object index is removed.
            var option = new Dropdown.OptionData((string) representation);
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
