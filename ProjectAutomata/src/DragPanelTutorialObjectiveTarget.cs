/*
 * Adds nothing to the base target; matching uses only the inherited guid, sibling-index and
 * bound-value checks.
 */
namespace ProjectAutomata
{
    public class DragPanelTutorialObjectiveTarget : TutorialObjectiveTarget
    {
    }
}
