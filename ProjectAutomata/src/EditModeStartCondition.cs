/*
 * Decides whether starting an edit mode should show this asset's help entry. If a building or
 * category is set, the event's mode must be a BuildBuildingMode whose current prefab matches both
 * filters. If isTerraforming is set, the mode must be a TerraformingEditMode in the chosen
 * sub-mode. With no filter set, every edit-mode start passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user starts any edit mode.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Edit Mode Start")]
    public class EditModeStartCondition : HelpCondition<EditModeStartEvent>
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        public bool isTerraforming;

        public TerraformingMode terraformingMode;

        protected override bool Handle(EditModeStartEvent e, IDictionary<string, object> arguments)
        {
            // Both filters need a BuildBuildingMode, so any other mode fails here once either
            // filter is set.
            if (building || category)
            {
                var mode = e.editMode as BuildBuildingMode;
                if (!mode)
                {
                    return false;
                }

                if (building && mode.currentPrefab != building)
                {
                    return false;
                }

                // The category test reads the prefab's category, so it applies even when no
                // specific building is required.
                if (category && !mode.currentPrefab.category.IsInCategory(category))
                {
                    return false;
                }
            }

            // This block is independent of the building block. terraformingMode is compared only
            // when this flag is set.
            if (isTerraforming)
            {
                var mode = e.editMode as TerraformingEditMode;
                if (!mode)
                {
                    return false;
                }

                if (mode.mode != terraformingMode)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
