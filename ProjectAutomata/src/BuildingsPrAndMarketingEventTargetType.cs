/*
 * Collects the Building assets a PR and marketing event targets, choosing them by category. The
 * target object is a list of building definitions, and its display name is always empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Buildings")]
    public class BuildingsPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
    {
        [GameDataObjectProperty(typeof(BuildingCategory))]
        public List<BuildingCategory> categories;

        public override object GetTargetObject(SettlementBase settlement, int seed, ref string serializedData)
        {
            var buildings = new List<Building>();
            foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                // An empty category list matches every building; otherwise buildings with no
                // category are skipped.
                if (categories.Count == 0 ||
                    (building.category != null && building.category.IsInAnyCategory(categories)))
                {
                    buildings.Add(building);
                }
            }

            return buildings;
        }

        public override string GetTargetObjectName(object targetObject) => string.Empty;
    }
}
