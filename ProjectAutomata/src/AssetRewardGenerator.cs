/*
 * Collects buildings and regions and packages them, with the configured permit type, into an
 * AssetsAuctionReward. The lists keep growing across Add calls until ResetGenerator empties them,
 * so a new batch must start with a reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Auctions/AssetRewardGenerator")]
	public class AssetRewardGenerator : AuctionRewardGenerator
	{
		[SerializeField]
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType permitType;

		protected List<Building> _buildings = new List<Building>();

		protected List<Region> _regions = new List<Region>();

		public void AddBuildings(IEnumerable<Building> buildings)
		{
			_buildings.AddRange(buildings);
		}

		public void AddRegions(IEnumerable<Region> regions)
		{
			_regions.AddRange(regions);
		}

		public void AddRegion(Region region)
		{
			_regions.Add(region);
		}

		public void ResetGenerator()
		{
			_regions.Clear();
			_buildings.Clear();
		}

		/// <summary>
		/// The reward's constructor copies both lists, so resetting or refilling the generator
		/// later leaves rewards already made unchanged.
		/// </summary>
		public override IAuctionReward GenerateReward()
		{
			return new AssetsAuctionReward(_buildings, _regions, permitType);
		}
	}
}
