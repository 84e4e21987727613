/*
 * Generic base for harvester models. It defers loading to the module base and exempts hub and
 * radius from missing-field validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("hub", "radius")]
    public class CCCHarvesterModelBase<T>: CCCModuleModelBase<T> where T : Harvester
    {
        protected override void _LoadData(T component)
        {
            base._LoadData(component);
        }
    }
}
