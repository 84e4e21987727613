/*
 * Grants one permit type in one region to the winner. Resetting does nothing, so an auction
 * without a winner leaves permits as they were, whereas asset rewards give the full permit back to
 * State. Both fields are saved directly.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PermitAuctionReward : IAuctionReward
    {
        [SavegameSerialized]
        private Region _region;
        public Region region => _region;

        [SavegameSerialized]
        private PermitType _permitType;
        public PermitType permitType => _permitType;

        public PermitAuctionReward()
        {
        }

        public PermitAuctionReward(Region region, PermitType permitType)
        {
            this._region = region;
            this._permitType = permitType;
        }

        public void ClaimReward(IActor actor)
        {
            Debug.Log($"Granding permit reward for {_region} to {actor}");
            ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(_region, _permitType, actor);
        }

        public void ResetReward()
        {
            // Intentionally do nothing
        }

        public void Deserialize()
        {
        }

        public void Serialize()
        {
        }

        /// <summary>
        /// Uses the region's regional building, which may be null.
        /// </summary>
        public Building GetContext()
        {
            return region.regionalBuilding;
        }
    }
}
