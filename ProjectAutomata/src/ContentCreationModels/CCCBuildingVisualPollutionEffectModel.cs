/*
 * Loads a BuildingVisualPollutionEffect. The check interval range is copied straight into
 * _checkInterval, and the visual modifier name is resolved to a BuildingPollutionVisualModifier
 * game data asset.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingVisualPollutionEffect))]
    public class CCCBuildingVisualPollutionEffectModel : ContentCreationComponentModel<BuildingVisualPollutionEffect>
    {
        public RangedFloat checkInterval;
        public string visualModifier;
        protected override void _LoadData(BuildingVisualPollutionEffect component)
        {
            component._checkInterval = checkInterval;
            component.visualModifier = ContentCreationUtil.ResolveGameDataAsset<BuildingPollutionVisualModifier>(visualModifier);
        }
    }
}
