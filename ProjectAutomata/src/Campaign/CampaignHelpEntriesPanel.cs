/*
 * Shows a list of help entry view models one at a time with next and previous buttons. Activate
 * stores the list, shows the panel and selects the first entry; the buttons then call
 * SelectEntryAtIndex with the index one step away. Selection wraps at both ends, and after each
 * change the buttons are shown or hidden for the new index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ProjectAutomata;

namespace Campaign
{
    public class CampaignHelpEntriesPanel : MonoBehaviour
    {
        public Button nextEntryButton;
        public Button previousEntryButton;
        private List<HelpPanelEntryViewModel> _helpPanelEntries;
        private int _selectedEntryIndex;

        private void Awake()
        {
            nextEntryButton.onClick.AddListener(GoToNextEntry);
            previousEntryButton.onClick.AddListener(GoToPreviousEntry);
            // Buttons stay hidden until Activate supplies a list, so neither handler can run
            // before _helpPanelEntries is set.
            DeactivateButtons();
        }
        
        private void GoToNextEntry()
        {
            SelectEntryAtIndex(_selectedEntryIndex + 1);
        }
        
        private void GoToPreviousEntry()
        {
            SelectEntryAtIndex(_selectedEntryIndex - 1);
        }

        private void DeactivateButtons()
        {
            nextEntryButton.gameObject.SetActive(false);
            previousEntryButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// The list is kept by reference, not copied.
        /// </summary>
        public void Activate(List<HelpPanelEntryViewModel> helpPanelEntries)
        {
            _helpPanelEntries = helpPanelEntries;
            gameObject.SetActive(true);
            UpdateButtonsVisibility();
            SelectEntryAtIndex(0);
        }

        /// <summary>
        /// Every entry is deselected first so only one is ever marked. An index below zero wraps to
        /// the last entry and one past the end wraps to the first. Example: with 3 entries, -1
        /// selects index 2 and 3 selects index 0. With an empty list nothing is selected and the
        /// old index remains.
        /// </summary>
        private void SelectEntryAtIndex(int i)
        {
            if (i < 0)
                i = _helpPanelEntries.Count - 1;
            foreach (var entry in _helpPanelEntries)
            {
                entry.isSelected = false;
            }
            if (_helpPanelEntries.Count > i)
            {
                _selectedEntryIndex = i;
                _helpPanelEntries[i].isSelected = true;
            }
            else if (_helpPanelEntries.Count > 0)
            {
                _selectedEntryIndex = 0;
                _helpPanelEntries[0].isSelected = true;
            }
            UpdateButtonsVisibility();
        }

        /// <summary>
        /// With one entry or none, both buttons stay hidden. Otherwise next is hidden on the last
        /// entry and previous on the first; in the middle both show.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            DeactivateButtons();
            if (_helpPanelEntries.Count > 1)
            {
                if (_selectedEntryIndex == 0)
                {
                    nextEntryButton.gameObject.SetActive(true);
                }
                else if (_selectedEntryIndex == _helpPanelEntries.Count - 1)
                {
                    previousEntryButton.gameObject.SetActive(true);
                }
                else
                {
                    nextEntryButton.gameObject.SetActive(true);
                    previousEntryButton.gameObject.SetActive(true);
                }
            }
        }
    }
}
