/*
 * Exposes the current production progress as a float.
 */
namespace ProjectAutomata
{
    public interface IProductionProgressProvider
    {
        float GetProductionProgress();
    }
}
