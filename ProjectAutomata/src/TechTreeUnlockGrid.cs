/*
 * Lays out the cell view models for the selected tree as tierCount rows of _columnCount cells.
 * Each cell that holds an unlock gets that tree's name, description, icon and search flag, and the
 * tree is then handed to the line renderer. Assigning selectedTechTree rebuilds only when the
 * value changes. InitializeGrid must run before the first rebuild so the line renderer has
 * positions to look up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TechTreeUnlockGrid : MonoBehaviour
    {
        [SerializeField]
        private int _columnCount;

        [SerializeField]
        private TechTreeUnlockGridLineRenderer _lineRenderer;

        private TechTreeUIViewModel _selectedTechTree;

        private readonly List<TechTreeUnlockUIViewModel> _unlocks = new List<TechTreeUnlockUIViewModel>();
        private readonly List<TechTreeUnlock> _searchResults = new List<TechTreeUnlock>();

        public int columnCount => _columnCount;
        public List<TechTreeUnlockUIViewModel> unlocks => _unlocks;

        public TechTreeUIViewModel selectedTechTree
        {
            get => _selectedTechTree;
            set
            {
                if (_selectedTechTree != value)
                {
                    _selectedTechTree = value;
                    UpdateGrid();
                }
            }
        }

        public List<TechTreeUnlock> searchResults => _searchResults;

        public void InitializeGrid()
        {
            _lineRenderer.Initialize();
        }

        public void UpdateGrid()
        {
            // pre-cleanup
            foreach (var entry in unlocks)
            {
                // Old entries are blanked before the list is replaced, so anything still holding
                // them shows empty cells. With no tree selected, the blanked list is kept.
                entry.icon = null;
                entry.unlock = null;
                entry.isSearchResult = false;
            }

            // update grid if its needed
            if (selectedTechTree != null)
            {
                // reset grid
                unlocks.Clear();
                // For example, a tree with 5 tiers and 4 columns gets 20 cells.
                int numUnlocks = selectedTechTree.techTree.tierCount * _columnCount;
                for (var i = 0; i < numUnlocks; ++i)
                {
                    unlocks.Add(new TechTreeUnlockUIViewModel());
                }

                // assign techtree items to grid
                foreach (TechTreeUnlock unlock in selectedTechTree.techTree.unlocks)
                {
                    int column = unlock.GetColumnForTree(selectedTechTree.techTree);
                    // Row-major index: with 4 columns, tier 2 and column 3 give 2 * 4 + 3 = 11. If
                    // two unlocks land on one cell, the later one is kept.
                    int index = unlock.tier * _columnCount + column;

                    TechTreeUnlockUIViewModel entry = unlocks[index];
                    entry.unlock = unlock;
                    entry.unlockName = unlock.GetNameForTree(selectedTechTree.techTree);
                    entry.unlockDescription = unlock.GetDescriptionForTree(selectedTechTree.techTree);
                    entry.icon = unlock.GetIconForTree(selectedTechTree.techTree);
                    // searchResults is only read here, so changes to it show after the next
                    // UpdateGrid.
                    entry.isSearchResult = searchResults.Contains(unlock);
                }
            }

            // update line renderer
            _lineRenderer.UpdatePositions(selectedTechTree?.techTree);
        }
    }
}
