/*
 * The base asset for PR and marketing effects. Subclasses implement Apply to add modifiers. By
 * default, Revert undoes an effect by applying its negation, and global effects are not tied to a
 * region.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "prAndMarketingEventEffects")]
    public abstract class PrAndMarketingEventEffectType : ScriptableObject
    {
        /// <summary>
        /// When set, GetRegion returns null, and the loan effects apply to every settlement.
        /// </summary>
        public bool isGlobal;
        public bool applyOnLoad = true;

        public abstract void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier);

        /// <summary>
        /// For example, applying +0.2 and then reverting applies -0.2. This cancels only when the
        /// modifiers are additive.
        /// </summary>
        public virtual void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            Apply(settlement, actor, target, -1f*modifier);
        }

        public virtual bool Validate()
        {
            return true;
        }

        protected virtual Region GetRegion(SettlementBase settlement)
        {
            // Global effects pass a null region to modifier calls, and a null settlement also
            // gives null.
            return isGlobal ? null : settlement?.region;
        }
    }
}
