/*
 * Statistics source that exposes cashflow, the main tech tree, top production and sales, owned
 * permit regions and counts of tagged buildings.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IStatisticsAgent
    {
        ActorCashflow cashflow { get; }

        TechTree mainTechTree { get; }

        List<Product> topProduction { get; }
        List<Product> topSales { get; }
        List<Region> ownedPermits { get; }
        int CountBuildingsWithTag(BuildingTag tag);
    }
}
