/*
 * Defines a campaign asset, created from the editor's asset menu, that holds the campaign name, a
 * resource node used for the headquarters restriction and the ordered campaign steps. The
 * context-menu command walks every step and each of its objectives and has each one set up its
 * localization key.
 */
using UnityEngine;
using ProjectAutomata;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Campaign", menuName = "Project Automata/Campaign")]
    public class CampaignConfig : ScriptableObject
    {
        public string campaignName;

        public ResourceNode resourceNodeForHeadquartersRestriction;

        public Campaign.CampaignStep[] steps;

        [ContextMenu("Force Localization Keys Initialization")]
        public void InitializeLocalizationKey()
        {
            // Both steps and each step's objectives must be non-null, or the loops throw.
            foreach (Campaign.CampaignStep step in steps)
            {
                step.InitializeLocalizationKey();

                foreach (Campaign.CampaignObjective objective in step.objectives)
                    objective.InitializeLocalizationKey();
            }
        }
    }
}
