/*
 * Abstract base for tech tree unlock assets. It holds display text and icon, prerequisites,
 * included unlocks, research cost and time formulas, a tier and a list of placements in one or
 * more trees, while subclasses supply what Unlock does. OnGameDataLoaded indexes the placements by
 * tree. The per-tree getters use that index to return a placement's column or its name,
 * description and icon overrides. They fall back to the asset's own values when the unlock isn't
 * placed in that tree or the override is empty.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    [GameDataLoadedListener(INIT_EXECUTION_ORDER)]
    public abstract class TechTreeUnlock : ScriptableObject, IGameDataLoadedListener
    {
        [Serializable]
        [LocalizedType]
        public struct TechTreePlacement
        {
            [GameDataObjectProperty(typeof(TechTree))]
            public TechTree tree;
            /// <summary>
            /// Column within the tree's grid; the tier supplies the row.
            /// </summary>
            public int column;

            public ThemedSVGAsset overrideIcon;
            public LocalizedOverridableString overrideName;
            public LocalizedOverridableString overrideDescription;
        }

        public const int INIT_EXECUTION_ORDER = 0;

        public bool unlockedByDefault;

        public bool isTeaser;
        public ThemedSVGAsset icon;
        public string unlockName;

        [TextArea] public string description;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] requiredUnlocks;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] includedUnlocks;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula researchCost;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula researchTime;

        public int tier;
        public List<TechTreePlacement> trees = new List<TechTreePlacement>();
        /// <summary>
        /// Maps each tree to its index in trees. It stays empty until OnGameDataLoaded runs, so
        /// earlier lookups act as if the unlock is in no tree.
        /// </summary>
        private Dictionary<TechTree, int> _treeMappings = new Dictionary<TechTree, int>();

        public abstract void Unlock(TechTreeAgent unlocker);
        public virtual void OnTechTreeUserRegistered(TechTreeUser user, TechTreeAgent unlocker) { }

        public bool ContainedByTree(TechTree tree)
        {
            return _treeMappings.ContainsKey(tree);
        }

        public int GetColumnForTree(TechTree tree)
        {
            if (!_treeMappings.TryGetValue(tree, out int index))
            {
                // -1 signals that the unlock has no placement in this tree.
                return -1;
            }

            return trees[index].column;
        }

        public SVGAsset GetIconForTree(TechTree tree)
        {
            if (!_treeMappings.TryGetValue(tree, out int index))
            {
                return icon;
            }

            ThemedSVGAsset overrideIcon = trees[index].overrideIcon;

            // Falls back when the placement has no override icon, or has one whose value is null.
            if (overrideIcon?.value != null)
            {
                return overrideIcon.value;
            }

            return icon;
        }

        public string GetNameForTree(TechTree tree)
        {
            if (!_treeMappings.TryGetValue(tree, out int index))
            {
                return unlockName;
            }

            LocalizedOverridableString overrideName = trees[index].overrideName;

            if (overrideName == null || !overrideName.hasOverride)
            {
                return unlockName;
            }

            // Relies on LocalizedOverridableString converting to string.
            return overrideName;
        }

        public string GetDescriptionForTree(TechTree tree)
        {
            if (!_treeMappings.TryGetValue(tree, out int index))
            {
                return description;
            }

            LocalizedOverridableString overrideDescription = trees[index].overrideDescription;

            if (overrideDescription == null || !overrideDescription.hasOverride)
            {
                return description;
            }

            return overrideDescription;
        }

        public override string ToString()
        {
            return unlockName;
        }

        public virtual void OnGameDataLoaded()
        {
            _treeMappings.Clear();

            for(int i = 0; i < trees.Count; i++)
            {
                // If trees lists the same tree twice, the later placement wins.
                _treeMappings[trees[i].tree] = i;
            }
        }
    }
}
