/*
 * Groups the warehouse dispatches of one category type for display, with a header and an expanded
 * flag. The header is set once at construction, either from the category group asset mapped to the
 * type or from fixed text for the issues category. The dispatch list is cleared and filled by its
 * owner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class WarehouseDispatchCategoryViewModel
    {
        public readonly List<WarehouseDispatchViewModel> dispatches = new List<WarehouseDispatchViewModel>();
        public readonly DispatchCategoryType categoryType;
        [NonLocalizedField] public string headerText;

        /// <summary>
        /// New categories start open.
        /// </summary>
        public bool expanded = true;

        /// <summary>
        /// Reflects the current contents, which the owner replaces on every update.
        /// </summary>
        public bool isEmpty => dispatches.Count == 0;
        
        private string dispatchesWithIssuesCategoryName = "Dispatches With Issues";

        public WarehouseDispatchCategoryViewModel(DispatchCategoryType categoryType)
        {
            this.categoryType = categoryType;

            GenerateHeaderText();
        }

        void GenerateHeaderText()
        {
            var categoryGroup = categoryType switch
            {
                DispatchCategoryType.Factories => GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Factories"),
                DispatchCategoryType.Farms => GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Farms"),
                DispatchCategoryType.Shops => GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Commercial"),
                DispatchCategoryType.Pollution => GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Pollution"),
                DispatchCategoryType.Gatherers => GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Gatherers"),
                DispatchCategoryType.DispatchesWithIssues => null,
                _ => null
            };

            // Checked after the switch, which yields null for this type; without this branch the
            // issues category would log an error.
            if (categoryType == DispatchCategoryType.DispatchesWithIssues)
            {
                headerText = dispatchesWithIssuesCategoryName;
                return;
            }

            if (categoryGroup)
            {
                headerText = categoryGroup.groupName;
            }
            else
            {
                // An unmapped type logs an error and falls back to the enum name, such as "Farms".
                Debug.LogError($"No category group for category: {categoryType}");
                headerText = categoryType.ToString();
            }
        }

        public void ToggleExpanded()
        {
            expanded = !expanded;
        }
    }
}
