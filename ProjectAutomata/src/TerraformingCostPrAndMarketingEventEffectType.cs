/*
 * Adds a terraforming cost modifier for the actor, scoped to the settlement's region unless the
 * effect is global. The target is ignored.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Terraforming Cost")]
    public class TerraformingCostPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            actor.modifiers.AddTerraformingCostModifier(modifier, GetRegion(settlement));
        }

        /// <summary>
        /// Invalid when the current difficulty settings turn terraforming off.
        /// </summary>
        public override bool Validate()
        {
            return base.Validate() && ManagerBehaviour<GameParametersManager>.instance.difficulty.terraforming;
        }
    }
}
