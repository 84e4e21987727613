using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Controls population growth and tier progression for a settlement.
    /// </summary>
    public interface ISettlementGrowth
    {
        /// <summary>
        /// True if growth has been disabled or the required number of houses hasn't been built to proceed to the next city tier
        /// </summary>
        bool populationLimitReached { get; }

        int GetPopulationCapacity();

        /// <summary>
        /// Returns the tier for the current population; the next method uses the capacity instead.
        /// </summary>
        SettlementTier GetTierForCurrentPopulation();
        SettlementTier GetTierForCurrentPopulationCapacity();

        int GetTierThreshold(SettlementTier tier);

        /// <summary>
        /// Takes the consumed amount per product and returns whether growth happened.
        /// </summary>
        bool TryGrow(Dictionary<ProductDefinition, int> consumedProducts);
        bool CanGrow(int consumedProductsCount);

        bool IsGrowing();
        bool IsWaitingForSponsor();
        bool IsProspering();
        /// <summary>
        /// Returns how many residential buildings are needed.
        /// </summary>
        int GetNeededResidentialBuildings();

        /// <summary>
        /// Amount is a signed delta, so negative values shrink the population.
        /// </summary>
        void ChangePopulation(int amount);
    }
}
