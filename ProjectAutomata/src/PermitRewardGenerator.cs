/*
 * Builds a permit reward from a serialized region and permit type. The region can also be set in
 * code before GenerateReward, which captures both values at the moment it is called.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/PermitRewardGenerator")]
    public class PermitRewardGenerator : AuctionRewardGenerator
    {
        [SerializeField]
        private Region _region;
        public Region region
        {
            get
            {
                return _region;
            }
            set
            {
                _region = value;
            }
        }

        [SerializeField]
        private PermitType _permitType;

        public override IAuctionReward GenerateReward()
        {
            return new PermitAuctionReward(_region, _permitType);
        }
    }
}
