/*
 * Tracks, for one actor, which tech tree unlocks, buildings and recipes are unlocked, along with
 * per-building prices and the research state. Initialize must run first: it marks every known
 * unlock, recipe and building as locked, applies default unlocks for a new game, sets up research,
 * and for a loaded game replays the saved unlocked entries in dependency order. Only after that do
 * registered users get the current unlocks pushed to them. Each unlock goes through _Unlock, which
 * records the state, raises onUnlocked, then lets the unlock apply its own effect, such as calling
 * UnlockRecipe back on this agent. Unlock also cascades into included unlocks, and saving turns
 * the state dictionary into prefab identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class TechTreeAgent : ActorComponent, ITechTreeAgent
    {
        /// <summary>
        /// Created fresh in InitializeResearch for a new game; for a loaded game it must already
        /// hold the deserialized state, since only Initialize is called on it then.
        /// </summary>
        [SavegameSerialized]
        private TechTreeAgentResearchState _research;

        [SavegameSerialized]
        private SavegamePrefabIdentifier _saveSpecialization;

        /// <summary>
        /// Copied into the research state only when a new game starts; a loaded game keeps its
        /// saved count.
        /// </summary>
        public int freeUnlocks = 3;
        
        [FormerlySerializedAs("_defaultEfficiency")]
        public int initialEfficiency = 1;

        [FormerlySerializedAs("_maxUnlockableTierInDemo")]
        public int maxUnlockableTierInDemo = int.MaxValue;
        
        /// <summary>
        /// Any unlock placed in one of these trees counts as demo-locked, whatever its tier.
        /// </summary>
        [FormerlySerializedAs("_lockedTreesInDemo")]
        [GameDataObjectProperty(typeof(TechTree))]
        public List<TechTree> lockedTreesInDemo;
        
        /// <summary>
        /// Filled by OnSavegameSerialize from _unlockStates and read back by
        /// InitializeFromSavegame, which replays only the entries whose value is true.
        /// </summary>
        [SavegameSerialized]
        protected Dictionary<SavegamePrefabIdentifier, bool> _saveUnlockStates;
        
        /// <summary>
        /// Starts at each building's baseCost in Initialize and may be replaced through
        /// SetBuildingPriceOverride.
        /// </summary>
        private Dictionary<Building, double> _buildingPrices = new Dictionary<Building, double>();
        /// <summary>
        /// Holds every TechTreeUnlock asset; entries start false and only _Unlock sets them to
        /// true, and nothing in this class sets them back to false.
        /// </summary>
        private Dictionary<TechTreeUnlock, bool> _unlockStates = new Dictionary<TechTreeUnlock, bool>();
        /// <summary>
        /// Building and recipe flags start false for every asset and only turn true through
        /// UnlockBuilding or UnlockRecipe; assets missing from these tables read as locked.
        /// </summary>
        private Dictionary<Building, bool> _buildingUnlockState = new Dictionary<Building, bool>();
        private Dictionary<Recipe, bool> _recipeUnlockState = new Dictionary<Recipe, bool>();

        /// <summary>
        /// Whether or not the agent was fully initialized.
        /// </summary>
        public bool isInitialized { get; private set; }
        
        public TechTreeAgentResearchState research => _research;

        /// <summary>
        /// Raised once per unlock, right after its state turns true and before the unlock applies
        /// its own effect; not raised for repeats or teasers.
        /// </summary>
        public event Action<TechTreeUnlock> onUnlocked;

        public void OnTechTreeUserRegistered(TechTreeUser user)
        {
            // Ignored until Initialize has finished, so a user registered earlier receives no
            // unlocks from this call.
            if (!isInitialized)
                return;

            InitializeUser(user);
        }

        private void InitializeUser(TechTreeUser user)
        {
            // Notifies the user of each unlock currently marked true; locked ones are skipped.
            foreach (var unlockState in _unlockStates)
            {
                var unlock = unlockState.Key;
                bool isUnlocked = unlockState.Value;

                if (!isUnlocked)
                    continue;

                unlock.OnTechTreeUserRegistered(user, this);
            }
        }

        public void Initialize(bool wasLoadedFromSave)
        {
            // Initialize all unlocks + prices of all buildings in the game.
            foreach (TechTreeUnlock unlock in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
            {
                // Duplicate assets are logged and skipped; the entry stays false either way.
                if (_unlockStates.ContainsKey(unlock))
                {
                    Debug.LogErrorFormat("Unlock '{0}' registered more than once.", unlock.unlockName);
                    continue;
                }

                _unlockStates[unlock] = false;
            }

            foreach (Recipe recipe in GameData.instance.GetAssetsRO(typeof(Recipe)))
            {
                _recipeUnlockState[recipe] = false;
            }

            foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                _buildingUnlockState[building] = false;
                // Prices are reset to baseCost here, so an override set before Initialize is
                // overwritten.
                _buildingPrices[building] = building.baseCost;
            }

            // Unlock unlocks that are unlocked by default. Don't auto unlock unlocks for savegames since there may have
            // been changes to the unlock defaults since last savegame.
            if (!wasLoadedFromSave)
            {
                foreach (TechTreeUnlock unlock in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
                {
                    if (unlock.unlockedByDefault)
                        Unlock(unlock);
                }
            }

            // Runs after the default unlocks and before the savegame replay, so the research state
            // exists by the time saved unlocks are applied again.
            InitializeResearch(wasLoadedFromSave);

            // Restore unlock state from savegame.
            if (wasLoadedFromSave)
                InitializeFromSavegame();

            // Set last, so GetBuildingCost and OnTechTreeUserRegistered treat the agent as
            // uninitialized until all the state above is in place.
            isInitialized = true;
        }

        private void InitializeResearch(bool loadedFromSavegame)
        {
            // For a loaded game the deserialized _research is reused as it is; a new game gets a
            // fresh state seeded from the inspector values.
            if (!loadedFromSavegame)
            {
                _research = new TechTreeAgentResearchState
                {
                    efficiencyIndex = this.initialEfficiency,
                    freeUnlocks = this.freeUnlocks
                };
            }

            _research.Initialize(this, loadedFromSavegame);
        }

        public bool IsBuildingUnlocked(Building prefab)
        {
            bool unlocked = false;
            if (_buildingUnlockState.TryGetValue(prefab, out unlocked))
                return unlocked;

            return false;
        }

        public void UnlockBuilding(Building prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("Attempted to unlock null prefab!");
                return;
            }

            // A building not seen in Initialize is still added as unlocked; this class has no way
            // to lock it again.
            _buildingUnlockState[prefab] = true;
        }

        public bool IsRecipeUnlocked(Recipe recipe)
        {
            bool unlocked = false;
            if (_recipeUnlockState.TryGetValue(recipe, out unlocked))
                return unlocked;

            return false;
        }

        public void UnlockRecipe(Recipe recipe)
        {
            if (!recipe)
            {
                Debug.LogError("Attempted to unlock null recipe.");
                return;
            }

            _recipeUnlockState[recipe] = true;
        }

        /// <summary>
        /// Demo limits never apply while the tutorial runs or outside the demo build; otherwise an
        /// unlock is blocked if any tree it sits in is blocked or its tier exceeds
        /// maxUnlockableTierInDemo. Example: with the limit at 2, a tier 3 unlock in an allowed
        /// tree is blocked.
        /// </summary>
        public bool LockedByDemoMode(TechTreeUnlock unlock)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
                return false;
            
            if (!GameVersion.Get().demo)
                return false;

            foreach (var placement in unlock.trees)
            {
                if (LockedByDemoMode(placement.tree))
                    return true;
            }
            
            return unlock.tier > maxUnlockableTierInDemo;
        }

        public bool LockedByDemoMode(TechTree tree)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
                return false;
            
            if (!GameVersion.Get().demo)
                return false;

            return lockedTreesInDemo.Contains(tree);
        }

        public bool IsUnlocked(TechTreeUnlock unlock)
        {
            // Unknown unlocks are logged and read as locked, since isUnlocked defaults to false.
            if (!unlock || _unlockStates == null)
                return false;

            bool isUnlocked;
            if (!_unlockStates.TryGetValue(unlock, out isUnlocked))
                Debug.LogErrorFormat("Requested unlock state for unlock '{0}' but this unlock is unknown.", unlock);
                
            return isUnlocked;
        }

        /// <summary>
        /// Core step shared by every unlock path: null, already unlocked and teaser unlocks are
        /// skipped, so onUnlocked and the unlock's effect fire at most once per unlock. Included
        /// unlocks are not followed here.
        /// </summary>
        private void _Unlock(TechTreeUnlock unlock)
        {
            if (unlock == null)
            {
                Debug.LogError("Attempted to unlock null unlock!");
                return;
            }
            
            if (IsUnlocked(unlock) || unlock.isTeaser)
                return;

            _unlockStates[unlock] = true;
            onUnlocked?.Invoke(unlock);
            
            unlock.Unlock(this);
        }

        /// <summary>
        /// Applies just this one unlock, without its included unlocks.
        /// </summary>
        public void ForceUnlock(TechTreeUnlock unlock)
        {
            _Unlock(unlock);
        }

        public void ForceUnlocks(List<TechTreeUnlock> unlocks)
        {
            // Sorts by requiredUnlocks so the unlocks are applied in dependency order.
            var sequence = TopologicalSort.TSort(unlocks, unlock => unlock.requiredUnlocks);
            foreach (var unlock in sequence)
                ForceUnlock(unlock);
        }
        
        /// <summary>
        /// Recurses into includedUnlocks; an included unlock that is already unlocked is not
        /// applied again by _Unlock, but its own includes are still walked.
        /// </summary>
        public void Unlock(TechTreeUnlock unlock)
        {
            _Unlock(unlock);

            if (unlock.includedUnlocks != null && !unlock.isTeaser)
            {
                foreach (TechTreeUnlock includedUnlock in unlock.includedUnlocks)
                    Unlock(includedUnlock);
            }
        }

        public void UnlockChain(TechTreeUnlock unlock)
        {
            // GetUnlockChain fills a pooled list, which goes back to the pool after every entry
            // has gone through Unlock.
            var requiredUnlocks = ListPool<TechTreeUnlock>.Get();
            research.GetUnlockChain(unlock, requiredUnlocks);

            foreach (var requiredUnlock in requiredUnlocks)
                Unlock(requiredUnlock);

            ListPool<TechTreeUnlock>.Return(requiredUnlocks);
        }

        public bool UnlockSpendingPoints(TechTreeUnlock unlock)
        {
            // Can the user unlock?
            //
            // We're cheating a bit here: we're not spending points on intermediary unlocks. This simplifies the UX
            // a lot and should still be balanced.
            if (research.SpendUnlockPoints(1, true))
            {
                // Yes, they can.
                Unlock(unlock);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Falls back to baseCost before Initialize and for buildings missing from the price table,
        /// logging the latter only while the tech tree manager is enabled; a null building after
        /// Initialize returns 0.
        /// </summary>
        public double GetBuildingCost(Building building)
        {
            if (!isInitialized)
                return building.baseCost;

            if (!building)
            {
                Debug.LogError("No building found for queried price");
                return 0;
            }
            
            double cost;
            if (!_buildingPrices.TryGetValue(building, out cost))
            {
                if (ManagerBehaviour<TechTreeManager>.instance.isEnabled)
                    Debug.LogError("Queried price for unknown building " + building);
                
                return building.baseCost;
            }

            return cost;
        }

        public void SetBuildingPriceOverride(Building building, double overrideCost)
        {
            // GetBuildingCost returns this value once the agent is initialized.
            _buildingPrices.SetSafe(building, overrideCost);
        }

        public List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null)
        {
            // Appends every unlock marked true to preAlloc without clearing it, taking a list from
            // the pool when null is passed.
            ListPool<TechTreeUnlock>.GetIfNull(ref preAlloc);

            foreach (var unlockState in _unlockStates)
            {
                if (unlockState.Value)
                    preAlloc.Add(unlockState.Key);
            }

            return preAlloc;
        }

        void Update()
        {
            // Research advances only while the tech tree manager is enabled and once _research
            // exists.
            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled)
                return;
            
            _research?.Tick();
        }

        #region Savegame
        public void OnSavegameSerialize()
        {
            // Snapshots all unlock states, locked ones included, keyed by prefab identifier.
            _saveUnlockStates = _unlockStates.ToDictionary(
                kvp => SavegamePrefabIdentifier.Create(kvp.Key),
                kvp => kvp.Value);
        }

        /// <summary>
        /// Builds a dependency graph from the saved unlocked entries, drops any that no longer
        /// resolve to an unlock, and replays them in sorted order; the default unlocks of the
        /// current data are not added on this path.
        /// </summary>
        void InitializeFromSavegame()
        {
            var unlockedUnlocks = _saveUnlockStates.Where(kvp => kvp.Value).Select(kvp => (TechTreeUnlock) kvp.Key.GetPrefab()).ToList();
            
            var graph = new Dictionary<TechTreeUnlock, List<TechTreeUnlock>>();
            foreach (var unlock in unlockedUnlocks)
            {
                if (!unlock)
                {
                    Debug.LogWarning("Found null unlock in '_saveUnlockStates'. May be normal if loading a previous savegame version.");
                    continue;
                }
                
                var requiredUnlocks = new List<TechTreeUnlock>();
                if (unlock.requiredUnlocks != null && unlock.requiredUnlocks.Length > 0)
                    requiredUnlocks.AddRange(unlock.requiredUnlocks);
                
                graph.Add(unlock, requiredUnlocks);
            }

            var unlocks = TopologicalSort.TSort(graph.Keys, e =>
            {
                List<TechTreeUnlock> edge;
                // Any unlock TSort asks about that is not a key of the graph is logged and given
                // no requirements.
                if (!graph.TryGetValue(e, out edge))
                {
                    Debug.LogErrorFormat("Unlock not found in the graph: {0}", e.unlockName);
                    return new List<TechTreeUnlock>();
                }

                return edge;
            }).ToList();

            Debug.Log("Replaying tech tree unlock sequence: " + string.Join(",", unlocks.Select(u => u.unlockName).ToArray()));
            
            // Uses _Unlock rather than Unlock, so only the saved entries are restored, and an
            // unlock that is now a teaser is skipped.
            foreach (TechTreeUnlock unlock in unlocks)
                _Unlock(unlock);
        }

        #endregion
    }
}
