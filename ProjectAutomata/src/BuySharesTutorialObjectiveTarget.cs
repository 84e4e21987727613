/*
 * Accepts a click target, after the base checks, only when some data-bound list element on or
 * above it is bound to a share bundle whose company is not the human player.
 */
using UI.DataBindings;


namespace ProjectAutomata
{
    public class BuySharesTutorialObjectiveTarget : TutorialObjectiveTarget
    {
        private bool BundleOwnedByNonHumanPlayer()
        {
            // Walks every enclosing list element, not just the nearest, and returns true at the
            // first such bundle. It returns false when none of them is bound to a bundle.
            var listElements = GetComponentsInParent<DataBindingListElement>();
            for (int index = 0; index < listElements.Length; ++index)
            {
                var listElement = listElements[index];
                if (listElement.cachedObject is SharesBundleViewModel bundle && bundle.bundle.company != Player.humanPlayer)
                    return true;
            }

            return false;
        }

        public override bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (!base.IsObjectiveTarget(objective))
                return false;

            if (!BundleOwnedByNonHumanPlayer())
                return false;

            return true;
        }
    }
}
