/*
 * Registers GathererHub as a component type, taking all fields and loading from
 * CCCGathererHubModelBase.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(GathererHub))]
    public class CCCGathererHubModel : CCCGathererHubModelBase<GathererHub>
    {

    }
}
