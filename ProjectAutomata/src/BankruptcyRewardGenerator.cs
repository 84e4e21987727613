/*
 * An asset reward generator that also carries the auctioneer, so the bankruptcy reward can kill
 * that actor when the auction ends. SetAuctioner needs to be called before GenerateReward.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Auctions/BankruptcyRewardGenerator")]
    public class BankruptcyRewardGenerator : AssetRewardGenerator
    {
        private IActor _auctioner;

        public void SetAuctioner(IActor auctioner)
        {
            this._auctioner = auctioner;
        }

        public override IAuctionReward GenerateReward()
        {
            return new BankruptcyAuctionReward(_auctioner, _buildings, _regions, permitType);
        }
    }
}
