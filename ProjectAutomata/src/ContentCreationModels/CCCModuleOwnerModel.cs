/*
 * Configures a ModuleOwner with its module prefab, resolved by name as a Building game data asset,
 * plus the maximum module count and the radius. The runtime modules field is exempt from
 * validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ModuleOwner))]
    [CCMValidationSupressMissingFields("modules")]
    public class CCCModuleOwnerModel : ContentCreationComponentModel<ModuleOwner>
    {
        public string modulePrefab;
        public int maxModuleCount;
        public int radius;
        protected override void _LoadData(ModuleOwner component)
        {
            component.modulePrefab = ContentCreationUtil.ResolveGameDataAsset<Building>(modulePrefab);
            component.maxModuleCount = maxModuleCount;
            component.radius = radius;
        }
    }
}
