/*
 * Registers BuildingModuleOutline as a content component type. Its model has no fields, and
 * loading changes nothing on the component.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingModuleOutline))]
    public class CCCBuildingModuleOutlineModel : ContentCreationComponentModel<BuildingModuleOutline>
    {
        protected override void _LoadData(BuildingModuleOutline component)
        {

        }
    }
}
