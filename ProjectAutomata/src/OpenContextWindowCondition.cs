/*
 * Filters context UI openings by the building behind the panel: its prefab, its category, and
 * whether the local player owns it. When any filter is set, the UI must carry a
 * BuildingPanelViewModel, and the building's name is added as the "building" argument. With no
 * filter set, every opening passes without arguments.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user opens the context menu for a specified building.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Context Window")]
    public class OpenContextWindowCondition : HelpCondition<ContextUIOpenEvent>
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        public bool playerControlledOnly;

        protected override bool Handle(ContextUIOpenEvent e, IDictionary<string, object> arguments)
        {
            // Once a filter is set, context windows without a building view model fail.
            if (building || category || playerControlledOnly)
            {
                var viewmodel = e.ui.GetComponent<BuildingPanelViewModel>();
                if (!viewmodel)
                {
                    return false;
                }

                if (building && viewmodel.building.prefab != building)
                {
                    return false;
                }

                if (category && !viewmodel.building.category.IsInCategory(category))
                {
                    return false;
                }

                if (playerControlledOnly && viewmodel.building.buildingOwner != Player.activeActor)
                {
                    return false;
                }

                // Reads the name from the UI's context object rather than the view model, so that
                // object needs a Building component.
                arguments.Add("building", e.ui.context.GetComponent<Building>().buildingName);
            }

            return true;
        }
    }
}
