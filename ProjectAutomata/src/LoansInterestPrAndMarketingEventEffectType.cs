/*
 * Adds a loan interest modifier for the actor, keyed by settlement. The target is ignored. The
 * inherited Revert removes it by applying the negated value to the same settlements, as long as
 * isGlobal and the settlement list are unchanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Loans Interest")]
    public class LoansInterestPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            // A global effect reaches every settlement SettlementManager lists; otherwise only the
            // given settlement is affected.
            if (isGlobal)
            {
                foreach (var s in ManagerBehaviour<SettlementManager>.instance.settlements)
                {
                    actor.modifiers.AddLoanInterestModifier(modifier, s);
                }
            }
            else
            {
                actor.modifiers.AddLoanInterestModifier(modifier, settlement);
            }
        }
    }
}
