/*
 * Filters click-objective targets: after the base guid and sibling or object checks pass, the
 * terraforming entry bound to the nearest parent list element must hold the same action as this
 * component.
 */
using UI.DataBindings;


namespace ProjectAutomata
{
    /// <summary>
    /// Matches a terraforming entry in the construction bar by its action.
    /// </summary>
    public class ConstructionBarTerraformingActionTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        public TerraformingAction action;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            var dataBinding = GetComponentInParent<DataBindingListElement>();
            // A view model of any other type makes this cast throw rather than return false.
            var viewModel = (TerraformingActionConstructionBarMenuEntryViewModel) dataBinding.cachedObject;
            return viewModel.action == action;
        }
    }
}
