/*
 * Accepts a click target only when the base checks pass and the warehouse dispatch bound to the
 * enclosing list element has a destination whose prefab is the configured building.
 */
using UI.DataBindings;


namespace ProjectAutomata
{
    public class AwhDispatchSlotTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building prefab;

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            var dataBinding = GetComponentInParent<DataBindingListElement>();
            var dispatch = (WarehouseDispatchViewModel)dataBinding.cachedObject;
            // A dispatch with no destination gives null here, which matches only when prefab is
            // also unset.
            return dispatch.destination?.prefab == prefab;
        }
    }
}
