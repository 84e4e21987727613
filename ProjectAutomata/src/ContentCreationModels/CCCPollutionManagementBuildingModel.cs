/*
 * Builds a PollutionManagementBuilding from its definition. Each product sub-model is converted by
 * its Get method and gathered into a ProductList. The icon prefab and the cleaning icon are
 * resolved by name. The cleaning amounts, efficiency effects, update interval, topology flag and
 * terrain are copied as given.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(PollutionManagementBuilding))]
    public class CCCPollutionManagementBuildingModel : ContentCreationComponentModel<PollutionManagementBuilding>
    {
        public CCProductSubModel[] products;
        public string productIconPrefab;

        [CCMValidationFieldAlias("SvgIcon")]
        public string cleaningIcon;

        public float cleanAmount;
        public float cleanSpreadAmount;
        public float cleanSpreadEfficiencyEffect;
        public float cleanAmountEfficiencyEffect;
        public float productIconUpdaterInterval;

        public bool useTopology;
        public PollutionManager.Terrain terrain;

        protected override void _LoadData(PollutionManagementBuilding component)
        {
            component.products = new ProductList(products.Select(i => i.Get()));
            component.productIconPrefab = ContentCreationUtil.ResolveGameDataAsset<ProductIcon>(productIconPrefab);
            // The cleaning icon is found with ResolveAsset as an SVGAsset and wrapped in a
            // ThemedSVGAsset. The alias lets validation match cleaningIcon to SvgIcon.
            component.cleaningIcon = new ThemedSVGAsset(ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(cleaningIcon));
            component.cleanAmount = cleanAmount;
            component.cleanSpreadAmount = cleanSpreadAmount;
            component.cleanSpreadEfficiencyEffect = cleanSpreadEfficiencyEffect;
            component.cleanAmountEfficiencyEffect = cleanAmountEfficiencyEffect;
            component.productIconUpdaterInterval = productIconUpdaterInterval;

            component.useTopology = useTopology;
            component.terrain = terrain;
        }
    }
}
