/*
 * Registers BuildingTransportViz as a content component type with no settings, and loading sets
 * nothing on it.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(BuildingTransportViz))]
    public class CCCBuildingTransportVizModel : ContentCreationComponentModel<BuildingTransportViz>
    {
        protected override void _LoadData(BuildingTransportViz component)
        {

        }
    }
}
