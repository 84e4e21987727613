/*
 * Loads a BuildingEfficiency. The two modifier tables are copied into new arrays, the unlock names
 * are resolved to TechTreeUnlock assets, and the starting index is set.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingEfficiency))]
    public class CCCBuildingEfficiencyModel : ContentCreationComponentModel<BuildingEfficiency>
    {
        /// <summary>
        /// Both default tables have seven entries. The default initialEfficiencyIndex of 3 selects
        /// the fourth entry, where basic efficiency and upkeep are both 1.
        /// </summary>
        public float[] basicEfficiencyModifierValues = new float[] { 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2.0f };
        public float[] upkeepModifierValues = new float[] { 0.0f, 0.4f, 0.6f, 0.8f, 1.0f, 1.5f, 2.0f };
        public string[] unlocks;
        public int initialEfficiencyIndex = 3;

        protected override void _LoadData(BuildingEfficiency component)
        {
            component.basicEfficiencyModifierValues = basicEfficiencyModifierValues.ToArray();
            component.upkeepModifierValues = upkeepModifierValues.ToArray();
            component.unlocks = unlocks.Select(x =>
            {
                // A null or empty name gives a null entry, so the array keeps one slot per listed
                // name and positions stay aligned.
                return !string.IsNullOrEmpty(x) ? GameData.instance.GetAsset<TechTreeUnlock>(x) : null;
            }).ToArray();

            component.initialEfficiencyIndex = initialEfficiencyIndex;
        }
    }
}
