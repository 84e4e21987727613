/*
 * Resolves each listed restriction name to a BuildingPlacementRestriction game data asset and
 * stores the results on the BuildingPlacementValidator as a new array.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingPlacementValidator))]
    public class CCCBuildingPlacementValidatorModel : ContentCreationComponentModel<BuildingPlacementValidator>
    {
        public string[] restrictions;
        protected override void _LoadData(BuildingPlacementValidator component)
        {
            component.restrictions = ContentCreationUtil.ResolveGameDataAssets<BuildingPlacementRestriction>(restrictions).ToArray();
        }
    }
}
