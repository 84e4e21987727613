/*
 * Registers Factory as a recipe-using component. It inherits all loading from
 * CCCRecipeUserModelBase and exempts currentProgress from missing-field validation.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Factory))]
    [CCMValidationSupressMissingFields("currentProgress")]
    public class CCCFactoryModel : CCCRecipeUserModelBase<Factory>
    {

    }
}
