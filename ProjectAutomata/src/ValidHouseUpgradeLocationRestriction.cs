/*
 * Placement rule for upgrading houses in place. Every affected tile must be free of the listed
 * terrain blocks, and any building on it must have the same owner and carry one of the tags or
 * fall in one of the categories; a house among them must have a lower tier than both the requested
 * tier and the owner's top house tier. At least one existing building must be covered, and with
 * replaceWholeBuildingsOnly all tiles of each covered building must lie inside the footprint. The
 * pooled set and list are returned on every exit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Valid House Upgrade Location")]
	public class ValidHouseUpgradeLocationRestriction : BuildingPlacementRestriction
	{
		public bool replaceWholeBuildingsOnly = true;
		[GameDataObjectProperty(typeof(BuildingTag))]
		public List<BuildingTag> tags;
		[GameDataObjectProperty(typeof(BuildingCategory))]
		public List<BuildingCategory> categories;

		/// <summary>
		/// Same owner is required first; a matching tag accepts at once, otherwise the categories
		/// are tried in order.
		/// </summary>
		private bool CanReplaceBuildingAt(IActor owner, Building building)
		{
			if (owner == building.GetOwner())
			{
				if (building.HasAnyTag(tags))
				{
					return true;
				}
				else
				{
					foreach (BuildingCategory category in categories)
					{
						if (building.category.IsInCategory(category))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// An empty tile counts as replaceable, with building left null.
		/// </summary>
		private bool CanReplaceBuildingAt(IActor owner, int tile, out Building building)
		{
			if (ManagerBehaviour<BuildingManager>.instance.TryGetBuilding(tile, out building))
			{
				return CanReplaceBuildingAt(owner, building);
			}

			return true;
		}

		public override BuildingValidationResponse ValidatePlacement
		(
			Building prefab,
			IActor owner,
			PlacementContext context,
			int tile,
			Direction rotation,
			List<int> affectedTiles,
			SettlementTier tier
		)
		{
			// The owner is cast straight to SettlementBase, so it must be a settlement. Example:
			// requested tier 3 with a top house tier of 2 gives minTier 2, so a tier 2 house
			// blocks and a tier 1 house can be replaced.
			var targetTier = ((SettlementBase)owner).type.GetHousePrefabsTopTier();
			int minTier = Mathf.Min(tier.tierId, targetTier.tierId);
			var housesBeingUpgraded = HashSetPool<Building>.Get();

			foreach (var tileIndex in affectedTiles)
			{
				BlockReason defaultBlockFlags = BlockReason.Water | BlockReason.DiagonalSlope
						| BlockReason.ResourceNode | BlockReason.GroundLayer | BlockReason.GroundLayer2
						| BlockReason.SlopeStoN | BlockReason.SlopeEtoW | BlockReason.SlopeNtoS | BlockReason.SlopeWtoE;
				if (World.Block.IsBlocked(tileIndex, defaultBlockFlags))
				{
					HashSetPool<Building>.Return(housesBeingUpgraded);
					return BuildingValidationResponse.CANNOT_PLACE;
				}

				if (!CanReplaceBuildingAt(owner, tileIndex, out var otherBuilding))
				{
					HashSetPool<Building>.Return(housesBeingUpgraded);
					return BuildingValidationResponse.CANNOT_PLACE;
				}

				if (otherBuilding != null)
				{
					var house = otherBuilding.house;

					if (house != null && house.tier.tierId >= minTier)
					{
						HashSetPool<Building>.Return(housesBeingUpgraded);
						return BuildingValidationResponse.CANNOT_PLACE;
					}

					// The set holds each building once even when it covers several affected tiles,
					// and it includes non-house buildings that matched a tag or category.
					housesBeingUpgraded.Add(otherBuilding);
				}
			}

			// A footprint over only empty tiles fails: an upgrade must replace something.
			if (housesBeingUpgraded.Count == 0)
			{
				HashSetPool<Building>.Return(housesBeingUpgraded);
				return BuildingValidationResponse.CANNOT_PLACE;
			}

			if (replaceWholeBuildingsOnly)
			{
				// One pooled list is cleared and refilled for each covered building.
				var affectedTilesSet = ListPool<int>.Get();

				foreach (var housesBeingUpgradedBuilding in housesBeingUpgraded)
				{
					affectedTilesSet.Clear();
					housesBeingUpgradedBuilding.topology.GetAffectedTiles(affectedTilesSet);

					foreach (var tileIndex in affectedTilesSet)
					{
						// Example: a footprint covering only two tiles of a 2x2 house leaves two
						// outside, so placement fails.
						if (!affectedTiles.Contains(tileIndex))
						{
							ListPool<int>.Return(affectedTilesSet);
							HashSetPool<Building>.Return(housesBeingUpgraded);
							return BuildingValidationResponse.CANNOT_PLACE;
						}
					}
				}

				ListPool<int>.Return(affectedTilesSet);
			}

			HashSetPool<Building>.Return(housesBeingUpgraded);
			return BuildingValidationResponse.VALID;
		}
	}
}
