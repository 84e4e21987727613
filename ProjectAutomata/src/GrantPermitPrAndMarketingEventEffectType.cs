/*
 * Grants a configured permit to the actor in the settlement's region through PermitManager. The
 * modifier and target are ignored, and reverting leaves the permit in place.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Grant Permit")]
    public class GrantPermitPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        [GameDataObjectProperty(typeof(PermitType))]
        public PermitType permit;

        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target,
            float modifier)
        {
            // Uses settlement.region directly, so the isGlobal flag has no effect on which region
            // gets the permit.
            ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(settlement.region, permit, actor);
        }

        /// <summary>
        /// Overridden because the base Revert would call Apply with a negated modifier, which here
        /// would grant the permit again. A granted permit therefore stays granted.
        /// </summary>
        public override void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target,
            float modifier)
        {
            // NOP
        }
    }
}
