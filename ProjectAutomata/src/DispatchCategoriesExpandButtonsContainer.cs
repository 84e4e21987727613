/*
 * Keeps the per-category expand buttons and the expand-all button in step with the expanded flags
 * of the warehouse view model's dispatch categories. Child buttons register here from their own
 * Awake and forward their clicks here. One button's click flips its own category. The expand-all
 * button opens every eligible category unless all of them are already open, in which case it
 * closes them. Update repaints every button icon each frame from the current flags, and the issues
 * category is left out of both the expand-all logic and the recoloring.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    // All DispatchCategoryExpandButton children register to this component
    public class DispatchCategoriesExpandButtonsContainer : MonoBehaviour
    {
        // Set this reference to toggle different DispatchViewModel categories via this component
        public WarehouseUIViewModel warehouseUiViewModel;

        // The 'Expand All' button that will toggle everything at once
        public Button expandAllButton;

        [Header("Colors")] 
        public Color buttonActiveColor;
        public Color buttonDisabledColor;

        /// <summary>
        /// Registered child buttons, with no duplicates, scanned each frame in Update to recolor
        /// the one matching each category.
        /// </summary>
        private List<DispatchCategoryExpandButton> _buttons = new List<DispatchCategoryExpandButton>();

        private void Awake()
        {
            // Returning here leaves the expand-all button with no listener, so it does nothing
            // until the reference is set and the component is woken again.
            if (warehouseUiViewModel == null)
            {
                Debug.LogError("WarehouseUIViewModel is null, must be set in the inspector");
                return;
            }
            
            expandAllButton.onClick.AddListener(OnAllButtonClick);
        }

        // This is called by all the DispatchCategoryExpandButton children to register themselves
        public void RegisterButton(DispatchCategoryExpandButton button)
        {
            if (_buttons.Contains(button))
            {
                return;
            }
            _buttons.Add(button);
        }

        private void OnAllButtonClick()
        {
            // Empty categories and the issues category are ignored. For example, with three
            // eligible categories of which one is open, anyAreExpanded is true and allExpanded is
            // false, so all open. With all three open, all close. With none open, or no eligible
            // category at all, SetAllExpanded(true) runs.
            bool anyAreExpanded = false;
            bool allExpanded = true;
            // Each read of dispatchCategories rebuilds the category dispatch lists from the
            // warehouse, so isEmpty reflects the current clients.
            foreach (var category in warehouseUiViewModel.dispatchCategories)
            {
                if (!category.isEmpty && category.categoryType != DispatchCategoryType.DispatchesWithIssues)
                {
                    if (category.expanded)
                    {
                        anyAreExpanded = true;
                    }
                    else
                    {
                        allExpanded = false;
                    }
                }
            }
            //we only want to set all to false if ALL categories are expanded, otherwise we set ALL to true
            if (anyAreExpanded)
            {
                SetAllExpanded(!allExpanded);
            }
            else
            {
                SetAllExpanded(true);
            }
        }

        /// <summary>
        /// Flips only the first category whose type matches the button, even if that category is
        /// empty.
        /// </summary>
        public void OnButtonClick(DispatchCategoryExpandButton dispatchCategoryExpandButton)
        {
            foreach (var category in warehouseUiViewModel.dispatchCategories)
            {
                if (category.categoryType == dispatchCategoryExpandButton.categoryType)
                {
                    category.expanded = !category.expanded;
                    break;
                }
            }
        }

        private void SetAllExpanded(bool value)
        {
            // Empty categories and the issues category keep their current flag.
            foreach (var category in warehouseUiViewModel.dispatchCategories)
            {
                if (!category.isEmpty && category.categoryType != DispatchCategoryType.DispatchesWithIssues)
                {
                    category.expanded = value;
                }
            }
        }

        private void Update()
        {
            if (warehouseUiViewModel == null)
            {
                return;
            }
            
            // Empty categories do not count against allExpanded, so a panel whose only non-empty
            // categories are open shows the expand-all button as active.
            bool allExpanded = true;
            foreach (var category in warehouseUiViewModel.dispatchCategories)
            {
                if (category.categoryType != DispatchCategoryType.DispatchesWithIssues)
                {
                    if (!category.isEmpty && !category.expanded)
                    {
                        allExpanded = false;
                    }
                    
                    for (int i = 0; i < _buttons.Count; i++)
                    {
                        if (_buttons[i].categoryType == category.categoryType)
                        {
                            // A button is shown active only while its category is both open and
                            // non-empty.
                            SetButtonColorActive(_buttons[i].buttonComponent, category.expanded && !category.isEmpty);
                        }
                    }

                    // This runs after every non-issue category, so earlier calls are overwritten
                    // and the color that sticks reflects every category checked.
                    SetButtonColorActive(expandAllButton, allExpanded);
                }
            }
        }

        public void SetButtonColorActive(Button button, bool value)
        {
            // Tints the SVGImage on the button's own GameObject, not the Button's target graphic.
            var textComponent = button.gameObject.GetComponent<SVGImage>();
            if (value)
            {
                textComponent.color = buttonActiveColor;
            }
            else
            {
                textComponent.color = buttonDisabledColor;
            }
        }
    }
}
