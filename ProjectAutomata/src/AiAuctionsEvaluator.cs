/*
 * Decides whether an AI player places a bid on an auction. ShouldBid is the only public decision
 * method. It rejects auctions the player already leads and applies a random bidChance roll. It
 * then requires a bid check, chosen by the type of the auction's bid controller, and a reward
 * check, chosen by the type of the reward. The tuning fields are asset data and are only read
 * here. GetHesitationTime separately turns a random day count into seconds for the caller to wait.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/AuctionsEvaluator")]
    public class AiAuctionsEvaluator : ScriptableObject
    {
        [Range(0, 1)]
        public float bidChance = 0.4f;
        public RangedFloat hesitationDaysRange;
        public float minBalance;
        public RangedFloat localPlayerBalanceRange;
        public int maxContracts = 1;
        public float minContractsPercentage;
        [Range(0, 1)]
        public float contractProductionThreshold = 0.8f;

        [GameDataObjectProperty(typeof(GrantPermitPrAndMarketingEventEffectType))]
        public GrantPermitPrAndMarketingEventEffectType permitEffect;

        public float GetHesitationTime()
        {
            // The range is in days and secondsPerDay converts it to seconds, so a range of 1–3
            // days at 10 seconds per day yields 10–30 seconds.
            return hesitationDaysRange.RandomInRange() * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
        }

        public bool ShouldBid(Auction auction, Bid lastBid, AiPlayer player)
        {
            // If the player already leads, another bid would only outbid itself. With no bids yet,
            // highestBid is null and the comparison is false, so the check passes.
            if (auction.highestBid?.bidder == player)
            {
                return false;
            }

            // Random.value lies in [0,1], so bidChance 0.4 lets about 40% of calls continue, and
            // at 1 every call passes.
            if (Random.value > bidChance)
            {
                return false;
            }

            // Both checks must pass, and EvaluateReward runs only when EvaluateBid returned true.
            return EvaluateBid(auction, player) && EvaluateReward(auction, player);
        }

        private bool EvaluateBid(Auction auction, AiPlayer player)
        {
            var bidController = auction.bidController;
            var reward = auction.reward;
            float nextBid = auction.nextBid;

            switch (bidController)
            {
                case MoneyBidController moneyBid:
                    return EvaluateMoneyBid(moneyBid, reward, nextBid, player);
                case ContractBidController contractBid:
                    return EvaluateContractBid(nextBid, player);
            }

            // Bid controllers of any other type never lead to a bid.
            return false;
        }

        private bool EvaluateMoneyBid(MoneyBidController bidController, IAuctionReward reward, float nextBid, AiPlayer player)
        {
            // The amount comes from the controller for a hypothetical bid by this player at the
            // auction's next bid value.
            float amount = bidController.CalculateAmount(reward, new Bid(player, nextBid));
            // The threshold is the larger of minBalance and the auto-bidding agent's current
            // threshold when that agent exists; minBalance 1000 with an agent threshold of 5000
            // gives 5000.
            var minMoneyThreshld = minBalance;
            var autoBidder = player.Get<AutoBiddingAuctionsAgent>();
            if (autoBidder != null)
            {
                minMoneyThreshld = Mathf.Max(minMoneyThreshld, autoBidder.currentAuctionMoneyThreshold);
            }
            // True only when the amount is strictly below that threshold.
            return amount < minMoneyThreshld;
        }

        private bool EvaluateContractBid(float nextBid, AiPlayer player)
        {
            // With maxContracts 1 a bid is allowed only while no contract is active, and nextBid
            // must strictly exceed minContractsPercentage.
            return player.contracts.activeContracts.count < maxContracts
                   && nextBid > minContractsPercentage
                ;
        }

        private bool EvaluateReward(Auction auction, AiPlayer player)
        {
            var reward = auction.reward;
            switch (reward)
            {
                case AssetsAuctionReward assetsReward:
                    return EvaluateAssetsReward(assetsReward, player);
                case ContractAuctionReward contractReward:
                    return EvaluateContractReward(contractReward, player);
                case PrAndMarketingAuctionReward rewardWrapper:
                    return EvaluatePrAndMarketingReward(auction, rewardWrapper, player);
            }

            // Reward types not listed above add no condition.
            return true;
        }

        private bool EvaluateAssetsReward(AssetsAuctionReward reward, AiPlayer player)
        {
            // Without an expansion agent there is no region interest to consult, so asset rewards
            // are declined.
            var agent = player.Get<IExpansionAgent>();
            if (agent == null)
            {
                return false;
            }

            // One interesting region among the reward's regions is enough.
            foreach (var region in reward.regions)
            {
                if (agent.IsInterestedIntoRegion(region))
                {
                    return true;
                }
            }

            return false;
        }

        private bool EvaluateContractReward(ContractAuctionReward reward, AiPlayer player)
        {
            if (!(reward.contract is DeliveryContract dc))
            {
                return false;
            }

            // Only contracts delivering into a region the player owns qualify.
            if (!player.ownedRegions.Contains(dc.target.building.region))
            {
                return false;
            }

            var productDef = dc.product;
            if (!IsRecipeUnlocked(player, productDef))
            {
                return false;
            }

            if (player.HatesProduct(productDef))
            {
                return false;
            }

            // We don't need to worry about the time to build at all, as we will enter the auction only when
            // we have the necessary production capabilities already built
            float requiredPerDay = (float)dc.amount / dc.duration;
            float production = player.zones.GetDailyProduction(productDef);
            return requiredPerDay * contractProductionThreshold < production;
        }

        private static bool IsRecipeUnlocked(IActor actor, ProductDefinition product)
        {
            // An actor with no tech tree is treated as having every recipe unlocked.
            if (actor.techTree == null)
            {
                return true;
            }

            // Any single unlocked recipe for the product is enough.
            foreach (var recipe in RecipeDatabase.instance.GetRecipes(product))
            {
                if (actor.techTree.IsRecipeUnlocked(recipe))
                {
                    return true;
                }
            }

            return false;
        }

        private bool EvaluatePrAndMarketingReward(Auction auction, PrAndMarketingAuctionReward reward,
                                                  AiPlayer player)
        {
            var settlementAuctioner = auction.auctioner as SettlementBase;
            if (settlementAuctioner == null)
            {
                // not supported. ideally, grant permit would just have a reference to a region
                return false;
            }

            var agent = player.Get<IExpansionAgent>();
            if (agent != null)
            {
                // The first effect whose type equals permitEffect decides alone, by interest in
                // the auctioning settlement's region; later effects are not examined.
                foreach (var effect in reward.rewardEvent.effects)
                {
                    if (effect.type != permitEffect)
                        continue;

                    return agent.IsInterestedIntoRegion(settlementAuctioner.region);
                }
            }

            // we only want to bid for advertisement rewards if there is a competition for the region
            if (!ManagerBehaviour<PermitManager>.instance.IsPermitTaken(settlementAuctioner.region))
            {
                return false;
            }

            // Reached when there is no expansion agent or no permit effect, and the region's
            // permit is already taken.
            return true;
        }
    }
}
