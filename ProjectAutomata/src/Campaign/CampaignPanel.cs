/*
 * Holds the state of the campaign step panel: the formatted step description, one display entry
 * per objective, and minimized and close flags. SetStep is how CampaignController feeds it; when
 * the step changes it resets the panel's position, formats the description and rebuilds the
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using ProjectAutomata;

namespace Campaign
{
    public class CampaignPanel : MonoBehaviour
    {
        [HideInInspector] public string currentStepDescription = "";

        public bool isMinimized { get; private set; }
        public GameObject closeConfirmationPopup;
        public List<CampaignObjectiveUIEntry> entries
        {
            get { return _entries; }
        }

        public List<HelpPanelEntryViewModel> helpPanelEntries { get; private set; }

        private readonly List<CampaignObjectiveUIEntry> _entries = new List<CampaignObjectiveUIEntry>();
        private CampaignStep _currentStep;
        private Vector3 _defaultPosition;

        private void Awake()
        {
            // The starting position is captured here so SetStep can put the panel back on each new
            // step.
            _defaultPosition = transform.position;
        }

        public void SetHelpPanelEntries(List<HelpPanelEntryViewModel> helpPanelEntriesList)
        {
            helpPanelEntries = helpPanelEntriesList;
        }

        public void SetStep(CampaignStep step)
        {
            // Passing the same step again does nothing, so its entries are not rebuilt and keep
            // their formatted descriptions.
            if (_currentStep != step)
            {
                transform.position = _defaultPosition;
                currentStepDescription = string.Empty;
                // A null step leaves the description empty, and RefreshEntries then leaves the
                // list empty.
                if (step)
                {
                    currentStepDescription = step.description;
                    currentStepDescription = InputManager.instance.Format(currentStepDescription);
                    currentStepDescription = Currency.FormatText(currentStepDescription);
                }
                _currentStep = step;
                RefreshEntries();
            }
        }

        private void RefreshEntries()
        {
            _entries.Clear();

            if (!_currentStep)
                return;

            foreach (var objective in _currentStep.objectives)
            {
                _entries.Add(new CampaignObjectiveUIEntry(objective));
            }
        }

        public void Minimize()
        {
            isMinimized = true;
        }

        public void Restore()
        {
            isMinimized = false;
        }

        /// <summary>
        /// Leaves the minimized state and shows the confirmation popup; nothing is closed here
        /// itself.
        /// </summary>
        public void Close()
        {
            isMinimized = false;
            closeConfirmationPopup.SetActive(true);
        }
    }
}
