/*
 * Filters building-panel tab openings made by the user. Each field that is set (module asset,
 * module name, building prefab, building category, contract flag) must match the event, and unset
 * fields pass. OpenBuildingModuleAfterUnlock calls this Handle first and then adds its own check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Use to trigger help when the user opens a tab in a building panel.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Open Building Module")]
    public class OpenBuildingModuleCondition : HelpCondition<BuildingModuleOpenEvent>
    {
        [NonLocalizedField] [GameDataObjectProperty(typeof(BuildingPanelModule))] public BuildingPanelModule module;
        /// <summary>
        /// This field hides the asset's own Object.name inside this class. Handle compares it with
        /// the opened module's object name.
        /// </summary>
        [NonLocalizedField] public string name;
        [GameDataObjectProperty(typeof(Building))] public Building building;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        public bool hasContract;
        public bool canBuy;

        protected override bool Handle(BuildingModuleOpenEvent e, IDictionary<string, object> arguments)
        {
            // Tabs that the user did not open never pass, whatever the other filters say.
            if (!e.userSelected)
            {
                return false;
            }

            if (module && e.module != module)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(name) && e.module.name != name)
            {
                return false;
            }

            // Compares the panel building's prefab, not the building instance, with the configured
            // asset.
            if (building && e.buildingPanel.building.prefab != building)
            {
                return false;
            }

            if (category && !e.buildingPanel.building.category.IsInCategory(category))
            {
                return false;
            }

            // Reads the contracts of the settlement the panel's building belongs to.
            if (hasContract && !e.buildingPanel.building.settlement.contracts.hasContract)
            {
                return false;
            }

            return true;
        }
    }
}
