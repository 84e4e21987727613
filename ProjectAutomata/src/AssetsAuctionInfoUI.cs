/*
 * Summarises an assets auction for display: it takes the seller to be the full-permit owner of the
 * first offered region, and tallies the offered buildings by kind along with the region count.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AssetsAuctionInfoUI : AuctionInfoUI
    {
        private Auction _auction;
        private AssetsAuctionReward _reward;
        private IActor _seller;

        public string sellerName { get => !string.IsNullOrEmpty(_seller.actorName) ? _seller.actorName : "Comptetitor"; }
        public int factoriesCount { get; private set; }
        public int gatherersCount { get; private set; }
        public int farmsCount { get; private set; }
        public int warehousesCount { get; private set; }
        public int regionCount { get; private set; }

        public override void Initialize(Auction auction)
        {
            _auction = auction;
            // The reward must be an AssetsAuctionReward with at least one region, since the seller
            // lookup reads regions[0].
            _reward = auction.reward as AssetsAuctionReward;
            _seller = PermitManager.instance.GetPermitOwner(_reward.regions[0], PermitManager.instance.fullPermit);
            foreach (var building in _reward.buildings)
            {
                // A building with a RecipeUser counts only if that is a Farm, GathererHub or
                // Factory; a building without one counts as a warehouse only when it carries a
                // Warehouse.
                var recipeUser = building.GetComponent<RecipeUser>();
                if (recipeUser)
                {
                    switch (recipeUser)
                    {
                        case Farm _: ++farmsCount; break;
                        case GathererHub _: ++gatherersCount; break;
                        case Factory _: ++factoriesCount; break;
                    }
                }
                else if (building.GetComponent<Warehouse>())
                    ++warehousesCount;
            }
            regionCount = _reward.regions.count;
        }
    }
}
