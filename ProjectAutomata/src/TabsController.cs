/*
 * Tracks which of its registered tabs is selected and switches them. Tabs register through AddTab,
 * clicks arrive through TabClicked, and removing the current tab hands selection to the first
 * remaining one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class TabsController : MonoBehaviour
    {
        public List<Tab> Tabs;

        public Color ActiveBackgroundColor;
        public Color ActiveTextColor;

        public Color DisabledBackgroundColor;
        public Color DisabledTextColor;

        Tab _currentlySelected;

        [ContextMenu("Select first tab")]
        public void SelectFirstTab()
        {
            TabClicked(Tabs.First());
        }

        public void Awake()
        {
            // Starts empty on every load, discarding any list set in the inspector; tabs add
            // themselves later through AddTab.
            Tabs = new List<Tab>();
        }

        public void Update()
        {
            // Refills an empty selection with the first tab each frame. A selection cleared by
            // DeselectCurrent therefore returns on the next frame while any tabs exist.
            if (_currentlySelected == null && Tabs.Count > 0)
            {
                SelectFirstTab();
            }
        }

        public void AddTab(Tab tab)
        {
            // Only the first StartSelected tab to register while nothing is selected becomes
            // current; every other tab is put into the deselected state.
            if (_currentlySelected == null && tab.StartSelected)
            {
                tab.Selected();
                _currentlySelected = tab;
            }
            else
            {
                tab.DeSelected();
            }

            Tabs.Add(tab);
        }

        public void RemoveTab(Tab tab)
        {
            if (Tabs.Contains(tab))
            {
                Tabs.Remove(tab);
            }

            // Losing the current tab moves selection to the first remaining tab, or clears it when
            // none remain.
            if (tab == _currentlySelected)
            {
                if (Tabs.Count > 0)
                {
                    Tabs[0].Selected();
                    _currentlySelected = Tabs[0];
                }
                else
                {
                    _currentlySelected = null;
                }
            }
        }

        public void TabClicked(Tab clickedTab)
        {
            // Passing the current tab again deselects and then reselects it.
            if (_currentlySelected)
            {
                _currentlySelected.DeSelected();
            }
            _currentlySelected = clickedTab;
            _currentlySelected.Selected();
        }

        /// <summary>
        /// API method ro clear the tab selection
        /// </summary>
        public void APIDeselectCurrent()
        {
            DeselectCurrent();
        }

        /// <summary>
        /// Core logic to clear tab selection
        /// </summary>
        /// <returns>returns true if a tab as deselected, it a selection was already cleared, false is returned</returns>
        public bool DeselectCurrent()
        {
            bool res = false;
            if (_currentlySelected)
            {
                _currentlySelected.DeSelected();
                res = true;
            }
            _currentlySelected = null;
            return res;
        }
    }
}
