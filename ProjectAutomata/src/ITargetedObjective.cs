/*
 * Objective that resolves the building targeted by a dynamic world event.
 */
namespace ProjectAutomata
{
    public interface ITargetedObjective
    {
        Building GetTargetBuilding(DynamicWorldEvent dynamicWorldEvent);
    }
}
