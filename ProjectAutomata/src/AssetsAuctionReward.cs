/*
 * An auction reward made of buildings, regions and a permit type. Claiming gives every building to
 * the winner and grants the permit in every region. Resetting returns the buildings to
 * State.instance and grants State the full permit in each region. The savegame attributes save the
 * fields, so Serialize and Deserialize have nothing extra to do.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AssetsAuctionReward : IAuctionReward
	{
		[SavegameSerialized]
		protected List<Building> _buildings;

		[SavegameSerialized(isGameDataEntity = true)]
		protected PermitType _permitType;

		[SavegameSerialized]
		protected List<Region> _regions = new List<Region>();

		/// <summary>
		/// Each access builds a new ReadOnlyList wrapper around the backing list.
		/// </summary>
		public ReadOnlyList<Building> buildings => new ReadOnlyList<Building>(_buildings);

		public ReadOnlyList<Region> regions => new ReadOnlyList<Region>(_regions);

		public PermitType permitType => _permitType;

		public AssetsAuctionReward()
		{
		}

		/// <summary>
		/// Copies both input lists, so later changes to the caller's lists do not reach this
		/// reward.
		/// </summary>
		public AssetsAuctionReward(List<Building> buildings, List<Region> regions, PermitType permitType)
		{
			_buildings = new List<Building>(buildings);
			_regions.AddRange(regions);
			_permitType = permitType;
		}

		public virtual void ClaimReward(IActor actor)
		{
			foreach (Region region in _regions)
			{
				ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(region, _permitType, actor);
			}
			foreach (Building building in _buildings)
			{
				building.ChangeOwner(actor);
			}
		}

		public virtual void ResetReward()
		{
			foreach (Building building in _buildings)
			{
				building.ChangeOwner(State.instance);
			}
			foreach (Region region in _regions)
			{
				// Grants the full permit here rather than _permitType, whichever permit was
				// auctioned.
				ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(region, ManagerBehaviour<PermitManager>.instance.fullPermit, State.instance);
			}
		}

		public void Deserialize()
		{
		}

		public void Serialize()
		{
		}

		/// <summary>
		/// Picks one building to stand for the reward: the first building, otherwise the regional
		/// building of the first region that has one, otherwise null. Example: with no buildings
		/// and regions [A with no regional building, B with one], it returns B's regional building.
		/// </summary>
		public Building GetContext()
		{
			Building building = buildings.FirstOrDefault();
			if (building == null)
			{
				Region region = regions.FirstOrDefault((Region r) => r.regionalBuilding);
				if (region == null)
				{
					return null;
				}
				building = region.regionalBuilding;
			}
			return building;
		}
	}
}
