/*
 * Copies authored auction settings onto the wrapped AuctionDefinition. The bid controller, reward
 * generator and custom info UI names are each resolved to a game data asset, while title, starting
 * bid and duration are copied as they are.
 */
namespace ProjectAutomata.ContentCreationModels.Auctions {
	[ContentCreationModel(entityType = typeof(AuctionDefinition))]
	public class CCAuctionDefinitionModel : CCSingleSOModel<AuctionDefinition> {

		public string bidController;
		public string rewardGenerator;
		public string customAuctionInfo;
		public string title;
		public float startingBid;
		public int duration;

		public override void LoadData() {
			obj.bidController = ContentCreationUtil.ResolveGameDataAsset<BidController>(bidController);
			obj.rewardGenerator = ContentCreationUtil.ResolveGameDataAsset<AuctionRewardGenerator>(rewardGenerator);
			obj.customAuctionInfo = ContentCreationUtil.ResolveGameDataAsset<AuctionInfoUI>(customAuctionInfo);
			obj.title = title;
			obj.startingBid = startingBid;
			obj.duration = duration;
		}
	}
}
