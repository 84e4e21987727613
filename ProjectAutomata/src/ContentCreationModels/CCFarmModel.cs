/*
 * Registers Farm as a gatherer hub type that uses CCCGathererHubModelBase loading.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Farm))]
    public class CCFarmModel : CCCGathererHubModelBase<Farm>
    {

    }
}
