/*
 * Wraps one tech tree category for the UI: a view model for each of its trees, the selected tree,
 * the active player's completion progress, and filtering by unlock name. Initialize must run
 * before SelectTree or Filter, because it creates the trees and filteredTrees lists those methods
 * use. A change of selected tree raises selectedTreeChanged with this category and the new tree,
 * so the owning view can react.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    public class TechTreeCategoryUIViewModel {
        public TechTreeCategoryUIViewModel(TechTreeCategory category, bool alwaysExpanded) {
            if (category == null) throw new ArgumentNullException(nameof(category));
            this.category = category;
            this.alwaysExpanded = alwaysExpanded;
        }

        public event Action<TechTreeCategoryUIViewModel, TechTreeUIViewModel> selectedTreeChanged;

        public TechTreeCategory category { get; }

        public int priority => category.uiOrder;
        public bool alwaysExpanded { get; }

        public string categoryName => category.categoryName;
        public SVGAsset icon => category.icon;

        public bool selected { get; set; }

        public bool expanded => alwaysExpanded || selected;

        public List<TechTreeUIViewModel> trees { get; private set; }

        public List<TechTreeUIViewModel> filteredTrees { get; private set; }

        public TechTreeUIViewModel selectedTree { get; private set; }

        public float progress {
            get {
                var techTree = Player.activeActor.techTree;
                var total = category.unlocks.count;
                // Gives the fraction of this category's unlocks the active player has; for
                // example, 3 of 12 gives 0.25.
                return Mathf.Clamp01((float) category.CountUnlocked(techTree) / total);
            }
        }

        /// <summary> Initialize the tech tree view model. This combines the view data with the state data. E.g. the trees that are shown for this category within the tree. </summary>
        public void Initialize() {
            trees = new List<TechTreeUIViewModel>();
            for (int i = 0; i < category.trees.count; i++) {
                var techTree = category.trees[i];
                trees.Add(new TechTreeUIViewModel(techTree));
            }

            filteredTrees = new List<TechTreeUIViewModel>();
            // An empty filter passes every tree, so filteredTrees starts out holding all trees.
            Filter(string.Empty, null);
        }

        public void SelectTree(TechTreeUIViewModel tree) {
            // Re-selecting the current tree returns before the event fires, so listeners are not
            // notified again.
            if (selectedTree == tree) return;
            foreach (var t in trees) {
                var selected = t == tree;
                t.selected = selected;
                if (selected) selectedTree = t;
            }

            // Passing null leaves every tree deselected by the loop above, and this line also
            // clears selectedTree.
            if (tree == null) selectedTree = null;

            selectedTreeChanged?.Invoke(this, selectedTree);
        }

        public bool Filter(string filter, List<TechTreeUnlock> searchResults) {
            // Only whitespace is stripped here, while unlock names are also lower-cased below, so
            // the filter must arrive lower-case to match. For example, "steam engine" becomes
            // "steamengine" and matches an unlock named "Steam Engine".
            filter = Regex.Replace(filter, @"\s+", string.Empty);
            filteredTrees.Clear();
            foreach (var tree in trees) {
                if (Filter(tree, filter, searchResults)) filteredTrees.Add(tree);
            }

            // Reports whether any tree passed, so the caller can drop categories with no match.
            return filteredTrees.Count > 0;
        }

        private bool Filter(TechTreeUIViewModel tree, string filter, List<TechTreeUnlock> searchResults) {
            if (string.IsNullOrEmpty(filter)) return true;
            var foundMatch = false;
            foreach (var unlock in tree.techTree.unlocks) {
                var unlockName = Regex.Replace(unlock.unlockName, @"\s+", string.Empty).ToLowerInvariant();
                if (!unlockName.Contains(filter)) continue;
                // With no result list, the first match settles it; otherwise every matching unlock
                // in the tree is collected.
                if (searchResults == null) return true;
                searchResults.Add(unlock);
                foundMatch = true;
            }

            return foundMatch;
        }
    }
}
