/*
 * Registers BuildingAnalysis as a content component type whose model has no settings, so loading
 * sets nothing on the component.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingAnalysis))]
    public class CCCBuildingAnalysisModel : ContentCreationComponentModel<BuildingAnalysis>
    {
        protected override void _LoadData(BuildingAnalysis component)
        {

        }
    }
}
