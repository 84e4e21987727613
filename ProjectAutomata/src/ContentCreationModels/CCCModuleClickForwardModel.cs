/*
 * Registers ModuleClickForward as a content component type with no settings, and loading leaves
 * the component untouched.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ModuleClickForward))]
    public class CCCModuleClickForwardModel : ContentCreationComponentModel<ModuleClickForward>
    {
        protected override void _LoadData(ModuleClickForward component)
        {

        }
    }
}
