/*
 * Shows research progress as "counted / target", using the checker's unlock count and the
 * objective's target amount, passed through GetFullStatusString. Without a checker the status is
 * empty.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveStatusResearch : WorldEventObjectiveStatusViewModelBase
    {
        public override string currentStatus 
        { 
            get
            {
                if (checker == null)
                {
                    return string.Empty;
                }

                int researchedCount = checker.GetResearchCount(worldEvent);
                // The target is read from the event's own objective rather than from the copy the
                // checker stores.
                int researchTarget = worldEvent.GetObjective<ResearchDynamicEventObjective>().target.amount;
                string statusDetails = $"{researchedCount} / {researchTarget}";

                return checker.GetFullStatusString(statusDetails);
            }
        }

        public WorldEventObjectiveCheckerResearch checker => GetChecker<WorldEventObjectiveCheckerResearch>();

        public WorldEventObjectiveStatusResearch(DynamicWorldEvent worldEvent) : base(worldEvent)
        {
        }
    }
}
