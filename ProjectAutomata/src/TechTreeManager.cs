using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Game-wide side of the tech tree: whether it is on, its config, which unlock a building or
    /// recipe needs, and the TechTreeUsers that generic unlocks apply to. When the world becomes
    /// ready it initializes every actor's agent that is not initialized yet, then raises
    /// initialized. With the tech tree off, every agent gets every unlock, so all can be built.
    /// </summary>
    [SavegameManagerObject]
    public class TechTreeManager : ManagerBehaviour<TechTreeManager>, IWorldReadyListener
    {
        public TechTreeManagerConfig config;

        [SavegameSerialized]
        private bool _isEnabled = true;

        public bool isEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        public bool isInitialized { get; private set; }

        /// <summary>
        /// Arguments: this manager, and whether the world was loaded from a savegame.
        /// </summary>
        public event Action<TechTreeManager, bool> initialized;

        private readonly List<TechTreeUser> _users = new List<TechTreeUser>();
        private Dictionary<Building, TechTreeBuildingUnlock> _buildingUnlocks;
        private Dictionary<Recipe, List<TechTreeRecipeUnlock>> _recipeUnlocks;

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
            {
                ITechTreeAgent agent = actor.techTree;
                // Agents set up by their owner already (AI players spawned this frame) keep their
                // state.
                if (agent == null || (agent is TechTreeAgent techTreeAgent && techTreeAgent.isInitialized))
                {
                    continue;
                }

                agent.Initialize(isLoadedFromSavegame);
                if (!isEnabled)
                {
                    List<TechTreeUnlock> unlocks = GameData.instance.GetAssets<TechTreeUnlock>();
                    agent.ForceUnlocks(unlocks);
                    ListPool<TechTreeUnlock>.Return(unlocks);
                }
            }

            isInitialized = true;
            initialized?.Invoke(this, isLoadedFromSavegame);
        }

        /// <summary>
        /// The building unlock that names this building, else the first whose category holds it;
        /// null when no unlock unlocks it.
        /// </summary>
        public TechTreeBuildingUnlock GetUnlockForBuilding(Building building)
        {
            BuildCaches();
            _buildingUnlocks.TryGetValue(building, out TechTreeBuildingUnlock unlock);
            return unlock;
        }

        /// <summary>
        /// Every recipe unlock listing this recipe, in GameData order; an unknown recipe gives a
        /// list that reads as empty.
        /// </summary>
        public ReadOnlyList<TechTreeRecipeUnlock> GetUnlocksForRecipe(Recipe recipe)
        {
            BuildCaches();
            if (recipe == null || !_recipeUnlocks.TryGetValue(recipe, out List<TechTreeRecipeUnlock> unlocks))
            {
                return default;
            }

            return new ReadOnlyList<TechTreeRecipeUnlock>(unlocks);
        }

        /// <summary>
        /// The first tree the unlock is placed in, or null.
        /// </summary>
        public TechTree GetTechTreeForUnlock(TechTreeUnlock unlock)
        {
            if (unlock == null || unlock.trees == null || unlock.trees.Count == 0)
            {
                return null;
            }

            return unlock.trees[0].tree;
        }

        /// <summary>
        /// The registered users whose current owner has this agent.
        /// </summary>
        public IEnumerable<TechTreeUser> GetUsersForAgent(ITechTreeAgent agent)
        {
            return _users.Where(user => user && ReferenceEquals(user.agent, agent)).ToList();
        }

        public void RegisterUser(TechTreeUser user)
        {
            if (!_users.Contains(user))
            {
                _users.Add(user);
            }
        }

        public void DeregisterUser(TechTreeUser user)
        {
            _users.Remove(user);
        }

        private void BuildCaches()
        {
            if (_buildingUnlocks != null)
            {
                return;
            }

            _buildingUnlocks = new Dictionary<Building, TechTreeBuildingUnlock>();
            _recipeUnlocks = new Dictionary<Recipe, List<TechTreeRecipeUnlock>>();
            List<TechTreeBuildingUnlock> categoryUnlocks = new List<TechTreeBuildingUnlock>();

            foreach (TechTreeUnlock unlock in GameData.instance.GetAssetsRO(typeof(TechTreeUnlock)))
            {
                if (unlock is TechTreeBuildingUnlock buildingUnlock)
                {
                    if (buildingUnlock.building && !_buildingUnlocks.ContainsKey(buildingUnlock.building))
                    {
                        _buildingUnlocks.Add(buildingUnlock.building, buildingUnlock);
                    }

                    if (buildingUnlock.category)
                    {
                        categoryUnlocks.Add(buildingUnlock);
                    }
                }
                else if (unlock is TechTreeRecipeUnlock recipeUnlock && recipeUnlock.recipes != null)
                {
                    foreach (Recipe recipe in recipeUnlock.recipes)
                    {
                        if (recipe == null)
                        {
                            continue;
                        }

                        if (!_recipeUnlocks.TryGetValue(recipe, out List<TechTreeRecipeUnlock> list))
                        {
                            list = new List<TechTreeRecipeUnlock>();
                            _recipeUnlocks.Add(recipe, list);
                        }

                        list.Add(recipeUnlock);
                    }
                }
            }

            // Category unlocks only fill buildings that no unlock names directly.
            foreach (TechTreeBuildingUnlock unlock in categoryUnlocks)
            {
                foreach (Building building in GameData.instance.GetAssetsRO(typeof(Building)))
                {
                    if (!_buildingUnlocks.ContainsKey(building) && building.category && building.category.IsInCategory(unlock.category))
                    {
                        _buildingUnlocks.Add(building, unlock);
                    }
                }
            }
        }
    }
}
