/*
 * Designer asset that describes a PR and marketing event. It holds a duration range, description
 * text with {id} placeholders, the targets and effects that PrAndMarketingEvent builds from it,
 * and optional auction data that can override the starting bid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Event")]
    [SavegameGameDataObject(gameDataType = "prAndMarketingEventDefinitions")]
    public class PrAndMarketingEventDefinition : ScriptableObject
    {
        public RangedInt duration;
        [TextArea] public string eventDescription;
        [GameDataObjectProperty(typeof(PrAndMarketingAuctionExtraInfo))]
        public PrAndMarketingAuctionExtraInfo auctionExtraInfo;
        public List<PrAndMarketingEventTargetDefinition> targets;
        public List<PrAndMarketingEventEffectDefinition> effects;

        /// <summary>
        /// Returns false with startingBid set to 0 when no extra info is set.
        /// </summary>
        public bool TryGetStartingBidOverride(SettlementBase settlement, out float startingBid)
        {
            startingBid = 0f;
            if (auctionExtraInfo != null)
                startingBid = auctionExtraInfo.GetStartingBid(settlement, this);
            return auctionExtraInfo != null;
        }

        /// <summary>
        /// Checks effects only; the event is invalid if any effect's type fails validation.
        /// </summary>
        public bool Validate()
        {
            foreach (var effect in effects)
                if (!effect.Validate())
                    return false;
            return true;
        }

        [System.Serializable]
        public class PrAndMarketingEventTargetDefinition
        {
            public string id;
            [GameDataObjectProperty(typeof(PrAndMarketingEventTargetType))]
            public PrAndMarketingEventTargetType type;
        }

        [System.Serializable]
        public class PrAndMarketingEventEffectDefinition
        {
            public string id;
            /// <summary>
            /// Id of a target in this definition, or empty for an effect that has no target.
            /// </summary>
            public string target;
            /// <summary>
            /// Range in whole percent, scaled by 0.01 when the event is randomized.
            /// </summary>
            public RangedInt modifier;
            [GameDataObjectProperty(typeof(PrAndMarketingEventEffectType))]
            public PrAndMarketingEventEffectType type;

            public bool Validate() => type.Validate();
        }
    }
}
