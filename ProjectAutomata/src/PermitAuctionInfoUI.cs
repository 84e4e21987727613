/*
 * Info widget for auctions that reward assets. It shows the first region in the reward and can pan
 * the camera to that region's building. Initialize must supply the auction before any member is
 * used.
 */
namespace ProjectAutomata
{
	using UnityEngine;

	public class PermitAuctionInfoUI : AuctionInfoUI
	{
		private Auction _auction;
		private AssetsAuctionReward _permitReward;
		public string regionName
		{
			get
			{
				return this._permitReward.regions[0].regionName;
			}
		}

		public override void Initialize(Auction auction)
		{
			this._auction = auction;
			this._permitReward = (auction.reward as AssetsAuctionReward);
		}

		public void MoveCameraToSettlement()
		{
			// Skips the camera move when the region has no building.
			if (this._permitReward.regions[0].regionalBuilding)
			{
				ManagerBehaviour<CameraManager>.instance.LookAt(this._permitReward.regions[0].regionalBuilding, LookAtMovementType.ANIMATED, 1f);
			}
		}
	}
}
