/*
 * Registers FactoryProductionProgressProvider as a content component type whose model has no
 * settings, so loading sets nothing.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(FactoryProductionProgressProvider))]
    public class CCCFactoryProductionProgressProviderModel : ContentCreationComponentModel<FactoryProductionProgressProvider>
    {
        protected override void _LoadData(FactoryProductionProgressProvider component)
        {

        }
    }
}
