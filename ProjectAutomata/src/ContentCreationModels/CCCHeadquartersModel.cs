/*
 * Loads a Headquarters by resolving the visuals-change bill category name to a MoneyBillCategory
 * game data asset. Both building panel module fields are exempt from missing-field validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Headquarters))]
    [CCMValidationSupressMissingFields("loansBuildingPanelModule", "researchBuildingPanelModule")]
    public class CCCHeadquartersModel : ContentCreationComponentModel<Headquarters>
    {

        public string changeVisualsBillCategory;
        protected override void _LoadData(Headquarters component)
        {
            component.changeVisualsBillCategory = ContentCreationUtil.ResolveGameDataAsset<MoneyBillCategory>(changeVisualsBillCategory);
        }
    }
}
