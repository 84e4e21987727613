/*
 * Loads a Field through the harvester base loader only; this override adds nothing beyond that
 * call.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Field))]
    public class CCCFieldModel : CCCHarvesterModelBase<Field>
    {
        protected override void _LoadData(Field component)
        {
            base._LoadData(component);
        }
    }
}
