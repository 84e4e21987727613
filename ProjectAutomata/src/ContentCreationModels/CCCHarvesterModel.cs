/*
 * Registers Harvester as a component type. Its _LoadData override is empty, so it sets nothing on
 * the component.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Harvester))]
    public class CCCHarvesterModel : CCCHarvesterModelBase<Harvester>
    {
        protected override void _LoadData(Harvester component)
        {

        }
    }
}
