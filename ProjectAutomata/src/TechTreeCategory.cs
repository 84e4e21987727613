/*
 * Gathers, after game data loads, the tech trees whose category is this one and the combined set
 * of their unlocks. An unlock shared by several trees is listed once. Trees are sorted by uiOrder
 * for display. Count and CountUnlocked apply a per-agent test to that combined unlock list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree Category", menuName = "Rise of Industry/Tech Tree/Tech Tree Category")]
    [GameDataLoadedListener(TechTreeCategory.INIT_EXECUTION_ORDER)]
    public class TechTreeCategory : DataCategory, IGameDataLoadedListener
    {
        public const int INIT_EXECUTION_ORDER = 2;

        public ThemedSVGAsset icon;

        private List<TechTree> _trees = new List<TechTree>();
        private List<TechTreeUnlock> _unlocks = new List<TechTreeUnlock>();

        public ReadOnlyList<TechTree> trees => new ReadOnlyList<TechTree>(_trees);
        public ReadOnlyList<TechTreeUnlock> unlocks => new ReadOnlyList<TechTreeUnlock>(_unlocks);

        //--------------
        // API
        //--------------
        public void OnGameDataLoaded()
        {
            // Both lists are cleared so a repeated load does not add duplicates.
            _trees.Clear();
            _unlocks.Clear();
            var treeUnlockSet = HashSetPool<TechTreeUnlock>.Get();
            List<TechTree> possibleTreesForThisTreeCategory = GameData.instance.GetAssets<TechTree>();

            foreach (var possibleTree in possibleTreesForThisTreeCategory)
            {
                if (possibleTree.category == this)
                {
                    _trees.Add(possibleTree);

                    foreach (var possibleUnlock in possibleTree.unlocks)
                    {
                        // The HashSet drops unlocks that appear in more than one tree. Example:
                        // two trees sharing X contribute X once.
                        treeUnlockSet.Add(possibleUnlock);
                    }
                }
            }

            ListPool<TechTree>.Return(possibleTreesForThisTreeCategory);

            // The HashSet is copied into a new list before the set goes back to its pool. The
            // order of unlocks follows the set's enumeration, not tree order.
            _unlocks = treeUnlockSet.ToList();
            HashSetPool<TechTreeUnlock>.Return(treeUnlockSet);

            _trees.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
        }

    
        /// <summary>
        /// Counts unlocks in this category for which condition(agent, unlock) is true.
        /// </summary>
        public int Count(ITechTreeAgent agent, System.Func<ITechTreeAgent, TechTreeUnlock, bool> condition)
        {
            int count = 0;

            foreach (TechTreeUnlock researchable in _unlocks)
            {
                if (condition(agent, researchable))
                {
                    count += 1;
                }
            }
            return count;
        }

        public int CountUnlocked(ITechTreeAgent agent) =>
            Count(agent, (x, y) => x.IsUnlocked(y));
    }
}
