/*
 * Extends recipe-user loading to any GathererHub type. The base loader runs first, and then the
 * rebuild-harvesters flag is copied onto the component.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCCGathererHubModelBase<T> : CCCRecipeUserModelBase<T> where T : GathererHub
    {
        public bool rebuildHarvestersAccordingToRecipe;
        protected override void _LoadData(T component)
        {
            base._LoadData(component);
            component.rebuildHarvestersAccordingToRecipe = rebuildHarvestersAccordingToRecipe;
        }
    }
}
