/*
 * Stands in for a tech tree agent under which everything counts as available: every building,
 * recipe and unlock query answers true, both demo-mode checks answer false, and every method that
 * would record an unlock or change a price does nothing. Building cost always comes straight from
 * the prefab's baseCost because price overrides are not stored. GetUnlocked reports every
 * TechTreeUnlock asset in game data as unlocked.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class FullyUnlockedTechTree : ActorComponent, ITechTreeAgent
    {
        public TechTreeAgentResearchState research { get; } = new TechTreeAgentResearchState();

        public event Action<TechTreeUnlock> onUnlocked;

        public void Initialize(bool isLoadedFromSavegame)
        {
            
        }

        public void OnTechTreeUserRegistered(TechTreeUser user)
        {
            
        }

        public bool IsBuildingUnlocked(Building prefab)
        {
            return true;
        }

        public void UnlockBuilding(Building prefab)
        {
            
        }

        public bool IsRecipeUnlocked(Recipe recipe)
        {
            return true;
        }

        public void UnlockRecipe(Recipe recipe)
        {
            
        }

        public bool LockedByDemoMode(TechTreeUnlock unlock)
        {
            return false;
        }

        public bool LockedByDemoMode(TechTree tree)
        {
            return false;
        }

        public bool IsUnlocked(TechTreeUnlock unlock)
        {
            return true;
        }

        public void ForceUnlock(TechTreeUnlock unlock)
        {
            
        }

        public void ForceUnlocks(List<TechTreeUnlock> unlocks)
        {
            
        }

        public void Unlock(TechTreeUnlock unlock)
        {
            
        }

        public void UnlockChain(TechTreeUnlock unlock)
        {
            
        }

        /// <summary>
        /// Reports success without spending points or recording anything, so callers see the unlock
        /// as bought.
        /// </summary>
        public bool UnlockSpendingPoints(TechTreeUnlock unlock)
        {
            return true;
        }

        public double GetBuildingCost(Building building)
        {
            return building.baseCost;
        }

        public void SetBuildingPriceOverride(Building building, double overrideCost)
        {
            
        }

        public List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null)
        {
            // A null preAlloc is replaced through ListPool. A supplied list is appended to without
            // being cleared, so any entries it already holds stay in front.
            ListPool<TechTreeUnlock>.GetIfNull(ref preAlloc);
            foreach (TechTreeUnlock unlock in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
            {
                preAlloc.Add(unlock);
            }
            return preAlloc;
        }
    }
}
