/*
 * Accepts a click target only when the base checks pass and the module prefab view model bound to
 * the enclosing data-bound list element refers to the configured building prefab.
 */
using UI.DataBindings;


namespace ProjectAutomata
{
    public class AddDepotButtonTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building prefab;
        private MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel _viewModel;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;
            
            // The view model is looked up on the first check and then cached, so a later rebinding
            // of the list element is not seen.
            if (_viewModel == null)
            {
                var listElement = GetComponentInParent<DataBindingListElement>();
                _viewModel = (MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel) listElement.cachedObject;
            }

            return _viewModel.prefab == prefab;
        }
    }
}
