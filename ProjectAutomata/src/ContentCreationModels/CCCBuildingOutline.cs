/*
 * Registers BuildingOutline as a content component type with no configurable fields, and loading
 * leaves the component untouched.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingOutline))]
    public class CCCBuildingOutline : ContentCreationComponentModel<BuildingOutline>
    {
        protected override void _LoadData(BuildingOutline component)
        {

        }
    }
}
