/*
 * Kinds of world event effect. They cover prices, efficiency, upkeep, dispatch cost, network
 * speed, recipe production, building and permit costs, demand, fines and grants, loan interest,
 * population, research speed and pollution.
 */
namespace ProjectAutomata
{
    public enum WorldEventEffectType
    {
        ProductPrice,
        BuildingEfficiency,
        Upkeep,
        DispatchCost,
        NetworkSpeed,
        RecipeProduction,
        BuildingCost,
        Demand,
        Fine,
        Grant,
        PermitCost,
        LoanIntereset,
        StateSoldProductsPrice,
        StateBoughtProductsPrice,
        Population,
        ResearchSpeed,
        Pollution,
        TerrainPollutionCleanup,
        PollutionRate
    }
}
