/*
 * Reports per-product daily production, consumption and net production as float rates.
 */
namespace ProjectAutomata
{
    public interface IProductionTracker
    {
        float GetDailyProduction(ProductDefinition product);
        float GetDailyConsumption(ProductDefinition product);
        float GetDailyNetProduction(ProductDefinition product);
    }
}
