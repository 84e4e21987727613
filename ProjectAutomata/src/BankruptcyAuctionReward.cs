/*
 * An asset reward that also kills the bankrupt auctioneer when the auction settles, whether the
 * assets went to a winner or were reset to State. The auctioneer is saved with the reward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class BankruptcyAuctionReward : AssetsAuctionReward
    {
        public BankruptcyAuctionReward()
        {
        }

        public BankruptcyAuctionReward(IActor auctioner, List<Building> buildings, List<Region> regions, PermitType permitType)
            : base(buildings, regions, permitType)
        {
            _auctioner = auctioner;
        }

        public override void ClaimReward(IActor actor)
        {
            base.ClaimReward(actor);
            BankruptAuctioner();
        }

        public override void ResetReward()
        {
            base.ResetReward();
            BankruptAuctioner();
        }

        /// <summary>
        /// Runs after the base class has moved the assets, in both the claim path and the reset
        /// path.
        /// </summary>
        private void BankruptAuctioner()
        {
            _auctioner.Kill();
        }

        [SavegameSerialized]
        private IActor _auctioner;
    }
}
