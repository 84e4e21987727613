/*
 * Builds a tech tree's unlock list after game data is loaded. It selects every loaded
 * TechTreeUnlock that reports it belongs to this tree. tierCount ends up one above the highest
 * tier among them. TechTreeCategory reads these lists in its own load step.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree", menuName = "Rise of Industry/Tech Tree/Tech Tree")]
    [GameDataLoadedListener(TechTree.INIT_EXECUTION_ORDER)]
    public class TechTree : ScriptableObject, IGameDataObject, IGameDataLoadedListener
    {
        /// <summary>
        /// TechTreeCategory uses 2 and reads each tree's unlocks, so trees need to run their load
        /// step first.
        /// </summary>
        public const int INIT_EXECUTION_ORDER = 1;

        public string techTreeName = "New Tech Tree";
        public ThemedSVGAsset icon;
        public int tierCount { get; private set; }

        public TechTreeCategory category;
        private List<TechTreeUnlock> _unlocks = new List<TechTreeUnlock>();
        /// <summary>
        /// Each access wraps the internal list in a new ReadOnlyList.
        /// </summary>
        public ReadOnlyList<TechTreeUnlock> unlocks => new ReadOnlyList<TechTreeUnlock>(_unlocks);
        public string groupName => category.categoryGroupName;

        public int uiOrder;

        DataCategory IGameDataObject.category => category;

        public void OnGameDataLoaded()
        {
            _unlocks.Clear();
            // The list from GetAssets is handed back to ListPool at the end, so it must not be
            // kept.
            List<TechTreeUnlock> possibleUnlocksForThisTree = GameData.instance.GetAssets<TechTreeUnlock>();

            foreach (TechTreeUnlock unlock in possibleUnlocksForThisTree)
            {
                if (unlock.ContainedByTree(this))
                {
                    _unlocks.Add(unlock);
                    // Example: unlocks with tiers 0, 2 and 3 give a tierCount of 4.
                    tierCount = Mathf.Max(tierCount, unlock.tier + 1);
                }
            }
            ListPool<TechTreeUnlock>.Return(possibleUnlocksForThisTree);
        }
    }
}
