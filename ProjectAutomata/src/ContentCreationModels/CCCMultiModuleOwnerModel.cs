/*
 * Extends module owner loading for MultiModuleOwner. The base settings are applied first, and then
 * the prefab category name is resolved to a BuildingCategory and set on the component cast to
 * MultiModuleOwner.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(MultiModuleOwner))]
    public class CCCMultiModuleOwnerModel : CCCModuleOwnerModel
    {
        public string prefabsCategory;
        protected override void _LoadData(ModuleOwner component)
        {
            base._LoadData(component);
            (component as MultiModuleOwner).prefabsCategory = ContentCreationUtil.ResolveGameDataAsset<BuildingCategory>(prefabsCategory);
        }
    }
}
