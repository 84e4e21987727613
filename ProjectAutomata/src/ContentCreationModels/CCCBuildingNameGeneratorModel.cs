/*
 * Loads the name format of a BuildingNameGenerator. The runtime fields nameUpToDate and
 * usingCustomName are exempt from missing-field validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingNameGenerator))]
    [CCMValidationSupressMissingFields("nameUpToDate", "usingCustomName")]
    public class CCCBuildingNameGeneratorModel : ContentCreationComponentModel<BuildingNameGenerator>
    {
        public string nameFormat = "%n %i";

        protected override void _LoadData(BuildingNameGenerator component)
        {
            component.nameFormat = nameFormat;
        }
    }
}
