/*
 * Generic view model for selectable items grouped in collapsible categories and stored in
 * ValueMaskOptionData. Subclasses override Initialize and pass plain CategoryDescription and
 * MaskElementDescription values to the protected overload. That overload installs an empty
 * category list and creates, without starting, a task to fill it. OnEnable starts the task on the
 * current synchronization context, and it adds each category and element with a yield after each
 * one. IsInitialized reports whether that task has completed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI.DataBindings;
using SVGImporter;
using System.Threading.Tasks;
using ProjectAutomata;

namespace ProjectAutomata
{
    [System.Serializable]
    public class ValueMaskOptionData
    {
        /// <summary>
        /// Serialized option value; the view's categories property reads and replaces this list.
        /// </summary>
        public List<ValueMaskListViewUI.ValueMaskCategory> categories = new List<ValueMaskListViewUI.ValueMaskCategory>();
    }

    public class ValueMaskListViewUI : NewGameOptionExpandableViewModel<ValueMaskOptionData>
    {
        /// <summary>
        /// Plain input describing one category, consumed by InitializeElements.
        /// </summary>
        public struct CategoryDescription
        {
            public string name;
            public List<MaskElementDescription> elements;

            public CategoryDescription(string name, List<MaskElementDescription> elements)
            {
                this.name = name;
                this.elements = elements;
            }
        }

        public struct MaskElementDescription
        {
            public UIContent content;
            public object userData;
            public bool selected;

            /// <summary>
            /// Elements start unselected unless a caller says otherwise.
            /// </summary>
            public MaskElementDescription(UIContent content, object userData, bool selected = false)
            {
                this.content = content;
                this.userData = userData;
                this.selected = selected;
            }
        }

        [System.Serializable]
        public class ValueMaskCategory
        {
            public string name { get; set; }
            /// <summary>
            /// Defaults to false, so categories start expanded.
            /// </summary>
            public bool minimized { get; set; }
            public void ToggleMinimized()
            {
                minimized = !minimized;
            }
            public List<ValueMaskElement> elements { get; set; } = new List<ValueMaskElement>();

        }

        [System.Serializable]
        public class ValueMaskElement
        {
            public UIContent content { get; set; }
            public bool selected { get; set; }
            public object userData { get; set; }

            /// <summary>
            /// Name, icon and tooltip are read live from content.
            /// </summary>
            public string name {
                get { return content.text; }
            }

            public SVGAsset icon {
                get { return content.icon; }
            }

            public string tooltip {
                get { return content.tooltip; }
            }

            public void ToggleSelected()
            {
                selected = !selected;
            }
        }
        public List<ValueMaskCategory> categories
        {
            // The getter returns null while optionValue is null, but the setter requires
            // optionValue.
            get => optionValue?.categories;
            set => optionValue.categories = value;
        }
        private System.Threading.Tasks.Task InitializeTask;

        public bool IsInitialized {
            get {
                return InitializeTask?.IsCompleted ?? false;
            }
        }

        protected virtual void OnEnable()
        {
            // Task.Start throws on a task that has already started, so re-enabling only starts it
            // while it is still in the Created state.
            if (InitializeTask != null && InitializeTask.Status == TaskStatus.Created)
            {
                InitializeTask.Start(TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// The base version does nothing; subclasses supply their descriptions to the overload
        /// below.
        /// </summary>
        protected override void Initialize()
        {
            
        }
        protected void Initialize(List<ValueMaskListViewUI.CategoryDescription> categoryDescriptions)
        {
            // Capacity is preset to the number of categories, but the list starts empty until the
            // task runs.
            categories = new List<ValueMaskListViewUI.ValueMaskCategory>(categoryDescriptions.Count);
            // Task's single state argument carries both lists as one tuple; it is the same list
            // instance the categories property now returns.
            this.InitializeTask = new System.Threading.Tasks.Task(this.InitializeElements, (
                categoryDescriptions,
                categories)
            );
        }

        async void InitializeElements(object context)
        {
            // The cast must match the tuple type built in Initialize exactly.
            var (categoryDescriptions, valueMaskCategories) = ((List<ValueMaskListViewUI.CategoryDescription>, List<ValueMaskListViewUI.ValueMaskCategory>))context;
            foreach (var categoryDescription in categoryDescriptions)
            {
                var cat = new ValueMaskListViewUI.ValueMaskCategory(){
                    elements = new List<ValueMaskListViewUI.ValueMaskElement>(),
                    name = categoryDescription.name
                };
                // Each category is added before its elements, so it appears empty first and then
                // fills.
                valueMaskCategories.Add(cat);
                await System.Threading.Tasks.Task.Yield();
                foreach (var mask in categoryDescription.elements)
                {
                    cat.elements.Add(new ValueMaskElement()
                    {
                        content = mask.content,
                        userData = mask.userData,
                        selected = mask.selected
                    });
                    await System.Threading.Tasks.Task.Yield();
                }
            }
        }

    }
}
