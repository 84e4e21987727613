/*
 * Configures a BuildingEffectsChecker from two optional settings, which default to offset
 * animations and an update interval of 1.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingEffectsChecker))]
    public class CCCBuildingAnimationCheckerModel : ContentCreationComponentModel<BuildingEffectsChecker>
    {
        public bool offsetAnimations = true;
        public float updateInterval = 1f;
        protected override void _LoadData(BuildingEffectsChecker component)
        {
            // forceEffectsValue is set true on every loaded component, whatever the model holds.
            component.forceEffectsValue = true;
            component.offsetAnimations = offsetAnimations;
            component.averageUpdateInterval = updateInterval;
        }
    }
}
