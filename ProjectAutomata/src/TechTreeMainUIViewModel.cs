/*
 * Drives the full-screen tech tree panel. On first enable it builds a category view model for each
 * TechTreeCategory asset, sorted by uiOrder, then initializes the grid, selects the first category
 * and applies an empty filter. Selection runs category, then tree, then unlock: choosing a
 * category picks its first visible tree and clears the unlock. A category's selectedTreeChanged
 * event calls back to make that category current and clear the other categories' trees. Filter
 * rebuilds the visible categories and the grid's search results, then moves the selection onto
 * something still visible.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata {
    public class TechTreeMainUIViewModel : MonoBehaviour, IFullscreenPanel {
        [SerializeField] private TechTreeUnlockGrid _grid;

        [SerializeField] private TechTreeUnlockTooltipViewModel _unlockTooltip;

        [SerializeField] private bool _alwaysExpandCategories = true;

        public UnityEvent onCategorySelectEvent;

        public List<TechTreeCategoryUIViewModel> categories { get; private set; }

        public List<TechTreeCategoryUIViewModel> filteredCategories { get; private set; }

        public TechTreeCategoryUIViewModel selectedCategory { get; private set; }

        public TechTreeUIViewModel selectedTree => selectedCategory?.selectedTree;

        public TechTreeUnlockUIViewModel selectedUnlock { get; private set; }

        public string filterText = "";

        public bool unlockTooltipVisible => selectedUnlock != null;

        private bool _initialized;

        public void SelectCategory(TechTreeCategoryUIViewModel category) {
            // This early return also stops recursion. SelectCategory(c) sets c as current, then
            // c.SelectTree raises the event, and OnSelectedTreeChanged calls SelectCategory(c)
            // again, which returns here.
            if (selectedCategory == category) return;

            foreach (var c in categories) {
                var selected = c == category;
                c.selected = selected;
                if (selected) {
                    selectedCategory = category;
                    // The first visible tree is picked only when this category has no tree
                    // selected yet.
                    if (selectedCategory.selectedTree == null && selectedCategory.filteredTrees.Count > 0) selectedCategory.SelectTree(selectedCategory.filteredTrees[0]);
                }
            }

            // For null, the loop above has already deselected every category; this clears the
            // current one too.
            if (category == null) selectedCategory = null;

            SelectUnlock(null);
        }

        public void SelectUnlock(TechTreeUnlockUIViewModel unlock, RectTransform anchor = null) {
            // Null or empty cells clear the tooltip target without dispatching a select event.
            if (unlock == null || unlock.empty) {
                selectedUnlock = null;
                return;
            }

            selectedUnlock = unlock;
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new UnlockSelectEvent(unlock.unlock));

            // Without an anchor, the tooltip is not re-anchored.
            if (anchor) _unlockTooltip.AnchorTo(anchor);
        }

        public void Filter(string filter) {
            if (!gameObject.activeSelf) gameObject.SetActive(true); // Need to enable gameobject so that Awake and OnEnable are called

            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive) filter = string.Empty; // Clear filter when tutorial is on, to ensure that the tutorial can be read correctly

            // This lower-casing is what lets the category filter, which only strips whitespace,
            // match its lower-cased unlock names.
            filter = filter.ToLowerInvariant();
            filterText = filter;
            filteredCategories.Clear();
            // Cleared once, then each category appends its matches, so the grid gets results from
            // every category.
            _grid.searchResults.Clear();
            foreach (var category in categories) {
                if (category.Filter(filter, _grid.searchResults)) filteredCategories.Add(category);
            }

            // The current category is kept if it is still visible; otherwise the first visible one
            // is chosen, or none if nothing matched.
            if (filteredCategories.Count == 0) SelectCategory(null);
            else if (!filteredCategories.Contains(selectedCategory)) SelectCategory(filteredCategories[0]);
            // Indexing filteredTrees[0] holds because a category only becomes visible when its
            // Filter left at least one tree.
            if (selectedCategory != null && !selectedCategory.filteredTrees.Contains(selectedCategory.selectedTree)) selectedCategory.SelectTree(selectedCategory.filteredTrees[0]);
            _grid.UpdateGrid();
        }

        private void OnSelectedTreeChanged(TechTreeCategoryUIViewModel category, TechTreeUIViewModel tree) {
            if (tree == null) return;
            // Other categories then drop their tree, so one tree is selected panel-wide. Their
            // SelectTree(null) raises the event with a null tree, which the check above ignores.
            SelectCategory(category);

            foreach (var c in categories) {
                if (c.selected) continue;
                c.SelectTree(null);
            }

            SelectUnlock(null);
            onCategorySelectEvent?.Invoke();
        }

        private void OnEnable() {
            if (!_initialized) {
                categories = new List<TechTreeCategoryUIViewModel>();
                var techTreeCategories = GameData.instance.GetAssets<TechTreeCategory>();
                // The sort makes categories[0], selected below, the one with the lowest uiOrder.
                techTreeCategories.Sort((ttc1, ttc2) => ttc1.uiOrder.CompareTo(ttc2.uiOrder));

                foreach (var category in techTreeCategories) {
                    var categoryViewModel = new TechTreeCategoryUIViewModel(category, _alwaysExpandCategories);
                    categoryViewModel.Initialize();
                    categoryViewModel.selectedTreeChanged += OnSelectedTreeChanged;
                    categories.Add(categoryViewModel);
                }

                _grid.InitializeGrid();
                ListPool<TechTreeCategory>.Return(techTreeCategories);
                // At least one category asset is required, because categories[0] throws on an
                // empty list.
                SelectCategory(categories[0]);
                // Must exist before Filter, which clears and refills it.
                filteredCategories = new List<TechTreeCategoryUIViewModel>();
                Filter(string.Empty);
                // The build runs once; later enables keep the categories, selection and filtered
                // lists.
                _initialized = true;
            }
        }

        private void OnDisable() {
            SelectUnlock(null);
            // Only the tooltip target and filterText reset; the filtered lists stay as they were
            // until Filter runs again.
            filterText = string.Empty;
        }

        public bool CanOpen() => ManagerBehaviour<TechTreeManager>.instance.isEnabled;
    }
}
