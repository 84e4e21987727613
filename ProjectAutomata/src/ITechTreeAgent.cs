using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Saved per actor; it tracks which tech tree unlocks the actor has.
    /// </summary>
    [SavegameEntityComponent]
    public interface ITechTreeAgent : IActorComponent 
    {
        TechTreeAgentResearchState research { get; }

        /// <summary>
        /// Pass true when loading, so the saved unlock state is not reset.
        /// </summary>
        void Initialize(bool isLoadedFromSavegame);

        event Action<TechTreeUnlock> onUnlocked;
        void OnTechTreeUserRegistered(TechTreeUser user);

        bool IsBuildingUnlocked(Building prefab);
        void UnlockBuilding(Building prefab);

        bool IsRecipeUnlocked(Recipe recipe);
        void UnlockRecipe(Recipe recipe);

        /// <summary>
        /// Demo mode can lock unlocks even when the unlock requirements are met.
        /// </summary>
        bool LockedByDemoMode(TechTreeUnlock unlock);
        bool LockedByDemoMode(TechTree tree);

        bool IsUnlocked(TechTreeUnlock unlock);

        /// <summary>
        /// force unlock the unlockable. Doesn't unlock the parents
        /// </summary>
        void ForceUnlock( TechTreeUnlock unlock );
        /// <summary>
        /// The list form of ForceUnlock; parents are not unlocked either.
        /// </summary>
        void ForceUnlocks(List<TechTreeUnlock> unlocks);

        /// <summary>
        /// Unlocks the given unlockable. If the
        /// unlock requirements are not satisfied, does nothing
        /// </summary>
        void Unlock( TechTreeUnlock unlock );

        /// <summary>
        /// Unlocks the given unlockable and all necessary prior unlockables
        /// to satisfy its unlock requirement.
        /// </summary>
        /// <param name="unlock"></param>
        void UnlockChain( TechTreeUnlock unlock );
        /// <summary>
        /// Returns false when the points do not allow the unlock.
        /// </summary>
        bool UnlockSpendingPoints(TechTreeUnlock unlock);
        double GetBuildingCost(Building building);
        /// <summary>
        /// Overrides the cost that GetBuildingCost returns for this building.
        /// </summary>
        void SetBuildingPriceOverride(Building building, double overrideCost);
        
        /// <summary>
        /// Writes into preAlloc when it is given.
        /// </summary>
        List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null);
    }
}
