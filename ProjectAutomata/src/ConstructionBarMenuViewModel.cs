/*
 * Models the open/close state and contents of the construction bar's popup menu. All groups live
 * in _allGroups, while groups holds reusable view models for a scrolling window of at most
 * maxGroupCount of them, starting at _groupIndex. Every add, remove, clear or scroll refreshes
 * that window and then recomputes how many columns each visible group gets, so that the entries
 * fit the screen width. Closing also clears all groups, and open state changes are reported
 * through isOpenChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConstructionBarMenuViewModel
    {
        /// <summary>
        /// Holds every group in order; the visible window is a slice of this list.
        /// </summary>
        private readonly List<ConstructionBarMenuEntryGroup> _allGroups = new List<ConstructionBarMenuEntryGroup>();
        public List<ConstructionBarMenuEntryGroupViewModel> groups { get; } = new List<ConstructionBarMenuEntryGroupViewModel>();

        public int maxGroupCount { get; set; }
        public int scrollAmount { get; set; }
        public float entryWidth { get; set; }

        private bool _isOpen;
        public bool isOpen
        {
            get => _isOpen;
            private set
            {
                // Setting the same value again raises no event.
                if (_isOpen == value) return;
                _isOpen = value;
                OnIsOpenChanged();
            }
        }

        private int _groupIndex;
        public bool canScrollLeft => _groupIndex > 0;
        /// <summary>
        /// Example: with 5 groups and 3 slots, scrolling right is allowed while the index is below
        /// 2.
        /// </summary>
        public bool canScrollRight => _groupIndex < _allGroups.Count - maxGroupCount;
        public bool canScrollInAnyDirection => _allGroups.Count > maxGroupCount;

        public event Action<ConstructionBarMenuViewModel, bool> isOpenChanged;

        public ConstructionBarMenuViewModel(int maxGroupCount, int scrollAmount, float entryWidth)
        {
            this.maxGroupCount = maxGroupCount;
            this.scrollAmount = scrollAmount;
            this.entryWidth = entryWidth;
        }

        public ConstructionBarMenuViewModel() { }

        public ConstructionBarMenuEntryGroup AddGroup(string name)
        {
            var group = new ConstructionBarMenuEntryGroup(name);
            // Subscribing makes entries added later trigger a layout pass.
            group.entryAdded += OnEntryAdded;
            _allGroups.Add(group);

            UpdateVisibleGroups();

            return group;
        }

        public bool RemoveGroup(string groupName)
        {
            // Only the last group with the given name is removed; a null argument matches an
            // unnamed group.
            for (var i = _allGroups.Count - 1; i >= 0; i--)
            {
                ConstructionBarMenuEntryGroup group = _allGroups[i];
                if (group.name != groupName) continue;
                // Unsubscribed before removal so the detached group no longer drives layout.
                group.entryAdded -= OnEntryAdded;
                _allGroups.RemoveAt(i);
                UpdateVisibleGroups();
                return true;
            }

            return false;
        }

        public void ClearGroups()
        {
            foreach (ConstructionBarMenuEntryGroup group in _allGroups)
                group.entryAdded -= OnEntryAdded;
            _allGroups.Clear();
            // The window resets to the start because the old index may exceed the new count.
            _groupIndex = 0;
            UpdateVisibleGroups();
        }

        public void Open() { isOpen = true; }

        public void Close()
        {
            isOpen = false;
            // Groups are cleared after the close event fires, so handlers still see the old
            // groups.
            ClearGroups();
        }

        public void ScrollLeft()
        {
            _groupIndex = Mathf.Max(_groupIndex - scrollAmount, 0);
            UpdateVisibleGroups();
        }

        public void ScrollRight()
        {
            // With fewer groups than slots, the upper bound is negative, so the index is held at
            // 0.
            _groupIndex = Mathf.Max(Mathf.Min(_groupIndex + scrollAmount, _allGroups.Count - maxGroupCount), 0);
            UpdateVisibleGroups();
        }

        private void UpdateVisibleGroups()
        {
            // View models already in the window are reused and pointed at the groups now shown;
            // new ones are added only when the window grows.
            for (var i = 0; i < maxGroupCount; i++)
            {
                var allGroupsIndex = i + _groupIndex;

                if (allGroupsIndex >= _allGroups.Count)
                    break;

                ConstructionBarMenuEntryGroupViewModel existing;
                if (i >= groups.Count)
                {
                    existing = new ConstructionBarMenuEntryGroupViewModel();
                    groups.Add(existing);
                }
                else
                {
                    existing = groups[i];
                }
                existing.group = _allGroups[allGroupsIndex];
                // The index is the position in _allGroups, not in the window, so a group keeps its
                // index and parity when the window scrolls.
                existing.index = allGroupsIndex;
            }

            // Surplus slots past the last group in the window are trimmed.
            for (var i = groups.Count - 1; i >= 0 && i >= _allGroups.Count - _groupIndex; i--)
                groups.RemoveAt(i);

            UpdateLayout();
        }

        private void OnEntryAdded(ConstructionBarMenuEntryGroup group, IConstructionBarMenuEntry entry) { UpdateLayout(); }

        private void UpdateLayout()
        {
            // With no group shown there is nothing to lay out, and the widest-group search below
            // needs at least one group.
            if (groups.Count == 0) return;

            var totalEntryCount = 0;

            foreach (ConstructionBarMenuEntryGroupViewModel group in groups)
            {
                int entryCount = group.entries.Count;
                totalEntryCount += entryCount;
                // Layout starts with one column per entry, and at least one column even for an
                // empty group.
                group.layoutMaxColumnCount = Mathf.Max(entryCount, 1);
            }

            float uiEntryWidth = entryWidth * GameOptions.uiScale;
            // Example: entryWidth 130 at uiScale 1 on a 1920-pixel-wide screen gives 14 columns.
            int maxVisibleColumns = Mathf.FloorToInt(Screen.width / uiEntryWidth);

            // If the screen fits fewer columns than there are groups, this stops once every group
            // is at 1 column.
            while (totalEntryCount > maxVisibleColumns)
            {
                ConstructionBarMenuEntryGroupViewModel maxColumns = null;

                // Scans backwards and replaces the pick only on a strictly larger count, so on
                // ties the last of the widest groups loses a column. Example: column counts 4 and
                // 4 shrink the second group.
                for (var i = groups.Count - 1; i >= 0; i--)
                {
                    ConstructionBarMenuEntryGroupViewModel group = groups[i];
                    if (maxColumns == null || group.layoutMaxColumnCount > maxColumns.layoutMaxColumnCount)
                        maxColumns = group;
                }

                // Every group is at one column, so no more columns can be removed.
                if (maxColumns.layoutMaxColumnCount <= 1) break;

                maxColumns.layoutMaxColumnCount--;
                // From here totalEntryCount counts the columns in use rather than entries.
                totalEntryCount--;
            }

            // rows becomes the tallest group's row count at the columns just chosen.
            var rows = int.MinValue;
            foreach (ConstructionBarMenuEntryGroupViewModel group in groups)
            {
                var groupRows = Mathf.CeilToInt((float)group.entries.Count / group.layoutMaxColumnCount);
                rows = Mathf.Max(rows, groupRows);
            }

            foreach (ConstructionBarMenuEntryGroupViewModel group in groups)
            {
                var entryCount = group.entries.Count;
                int columns = group.layoutMaxColumnCount;

                // Each group then drops columns while it still fits within that row count.
                // Example: 5 entries at 5 columns with rows 2: 4 columns give 2 rows and 3 give 2,
                // but 2 would give 3, so it settles at 3.
                while (columns > 1)
                {
                    var groupRows = Mathf.CeilToInt((float)entryCount / (columns - 1));
                    if (groupRows > rows) break;

                    columns--;
                }

                group.layoutMaxColumnCount = columns;
            }

            // Marks the bar dirty so ConstructionBarViewModel refreshes the UI in its next
            // LateUpdate.
            ConstructionBar.SetDirty();
        }

        private void OnIsOpenChanged()
        {
            isOpenChanged?.Invoke(this, _isOpen);
        }
    }
}
