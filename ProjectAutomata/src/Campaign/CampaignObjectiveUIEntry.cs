/*
 * Wraps an objective for display, formatting its description once at construction and appending
 * the live progress text on each read.
 */
using UnityEngine;
using ProjectAutomata;

namespace Campaign
{
    public struct CampaignObjectiveUIEntry
    {
        public CampaignObjective objective;
        
        private string _description;
        /// <summary>
        /// A null progress string still leaves a trailing space after the description.
        /// </summary>
        public string description => _description + " " + objective.GetProgressString();

        public bool isCompleted
        {
            // An entry with no objective, such as a default struct, counts as complete.
            get { return objective == null || objective.isCompleted; }
        }
        public bool haveHelpEntry
        {
            get { return objective != null && objective.associatedEntry != null; }
        }

        public CampaignObjectiveUIEntry(CampaignObjective objective)
        {
            this.objective = objective;
            // Input formatting runs first, then currency formatting on the result.
            _description = InputManager.instance.Format(objective.description);
            _description = Currency.FormatText(_description);
        }

        public void OpenHelpEntry()
        {
            if (haveHelpEntry && CampaignController.instance)
            {
                CampaignController.instance.OpenHelpEntry(objective.associatedEntry);
            }
        }
    }
}
