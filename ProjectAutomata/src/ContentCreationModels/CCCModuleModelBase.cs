/*
 * Generic base for Module models. Loading does nothing, and currentProgress and moduleOwner are
 * exempt from missing-field validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("currentProgress", "moduleOwner")]
    public class CCCModuleModelBase<T>: ContentCreationComponentModel<T> where T : Module
    {
        protected override void _LoadData(T component)
        {
        }
    }
}
