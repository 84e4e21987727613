/*
 * Registers ModulePossibleTilesHighlight as a content component type whose model has no settings,
 * so loading sets nothing.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ModulePossibleTilesHighlight))]
    public class CCCModulePossibleTilesHighlightModel : ContentCreationComponentModel<ModulePossibleTilesHighlight>
    {
        protected override void _LoadData(ModulePossibleTilesHighlight component)
        {

        }
    }
}
