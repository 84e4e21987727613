/*
 * Accepts a click target, after the base checks, only when the construction bar entry bound to the
 * enclosing list element is for the configured building.
 */
using UI.DataBindings;


namespace ProjectAutomata
{
    public class ConstructionBarBuildingEntryTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            var dataBinding = GetComponentInParent<DataBindingListElement>();
            // The direct cast throws if the element is bound to any other view model type.
            var viewModel = (BuildingConstructionBarMenuEntryViewModel) dataBinding.cachedObject;
            return viewModel.building == building;
        }
    }
}
