/*
 * Decides what building to place, and in which zone, for the product chosen for the current goal.
 * Candidate zones come from owned regions the player may build in and are then ranked. The first
 * building that produces the product decides whether a module or a standalone producer is tried.
 * If nothing fits, the goal is put on hold where allowed and the task fails with the three outputs
 * left null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Prepare To Build For Next Product")]
	public class PrepareToBuildForNextProductAction : AiPlayerAction
	{
		public ProductCategory rawResourceCategory;
		public SharedAiProductGoal productGoal;
		public SharedRegionZone productGoalZone;
		public SharedProductDefinition product;
		public SharedProductDefinition parentProduct;

		public SharedBuilding whatToBuild;
		public SharedBuilding moduleOwner;
		public SharedRegionZone whereToBuild;

		/// <summary>
		/// Ranks zones in three tiers: zones in the goal's production region first, then, for raw
		/// resources with a parent product, each region's production zone for that parent, then
		/// squared distance to the production zone's center, so 16 sorts before 25.
		/// </summary>
		private void SortZones(BehaviourTreeAiPlayerBrainState state, bool isRawResource, List<RegionZone> zones)
		{
			Region productionRegion = productGoalZone.Value.region;
			int productionZoneCenter = productGoalZone.Value.center;
			zones.Sort((zone, otherZone) =>
			{
				Region zoneRegion = zone.region;
				Region otherZoneRegion = otherZone.region;
				if (zoneRegion == productionRegion && otherZoneRegion != productionRegion)
				{
					return -1;
				}
				else if (zoneRegion != productionRegion && otherZoneRegion == productionRegion)
				{
					return 1;
				}

				if (isRawResource && parentProduct.Value != null)
				{
					RegionZone zoneForParentProduct;
					state.player.zones.TryGetProductionZone(zoneRegion, parentProduct.Value, out zoneForParentProduct);
					RegionZone otherZoneForParentProduct;
					state.player.zones.TryGetProductionZone(otherZoneRegion, parentProduct.Value, out otherZoneForParentProduct);

					if (zone == zoneForParentProduct && otherZone != otherZoneForParentProduct)
					{
						return -1;
					}
					else if (zone != zoneForParentProduct && otherZone == otherZoneForParentProduct)
					{
						return 1;
					}
				}

				float sqDist = Tile.DistanceSq(zone.center, productionZoneCenter);
				float otherSqDist = Tile.DistanceSq(otherZone.center, productionZoneCenter);
				return sqDist.CompareTo(otherSqDist);
			});
		}

		/// <summary>
		/// A goal that refuses to be held can still be held when the player's daily production of
		/// its product is zero or negative.
		/// </summary>
		private bool CanPutGoalOnHold(AiPlayer player, AiProductGoal goal)
		{
			if (goal.canBePutOnHold)
			{
				return true;
			}
			float dailyProduction = player.zones.GetDailyProduction(goal.product);
			return Mathf.Approximately(dailyProduction, 0f) || dailyProduction < 0f;
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			whatToBuild.Value = null;
			moduleOwner.Value = null;
			whereToBuild.Value = null;

			bool isGoalProduct = product.Value == productGoal.Value.product;
			bool isRawResource = product.Value.category.IsInCategory(rawResourceCategory);
			// The goal product or any non-raw product goes only into its production zone; a raw
			// ingredient of something else may go into either the industrial or rural zone of a
			// ready region.
			bool prefersAvoidingTransport = isGoalProduct || !isRawResource;

			// Gather all the zones the AI could build in
			List<RegionZone> zones = ListPool<RegionZone>.Get();
			foreach (Region region in state.player.ownedRegions)
			{
				if (!state.player.repurposing.CanBuildInRegion(region))
					continue;

				// Raw resources are only considered in regions where that resource is available.
				if (!isRawResource || region.IsResourceAvailable(product.Value))
				{
					if (prefersAvoidingTransport)
					{
						RegionZone zone;
						if (state.player.zones.TryGetProductionZone(region, product.Value, out zone))
							zones.Add(zone);
					}
					else
					{
						RegionZones zonesOfRegion;
						if (state.player.zones.TryGetZonesIfReady(region, out zonesOfRegion))
						{
							zones.Add(zonesOfRegion.industrialZone);
							zones.Add(zonesOfRegion.ruralZone);
						}
					}
				}
			}
			if (zones.Count == 0)
			{
				ListPool<RegionZone>.Return(zones);
				return TaskStatus.Failure;
			}

			SortZones(state, isRawResource, zones);

			// Check if we can build modules
			ReadOnlyList<Building> origins = RecipeDatabase.instance.GetOriginsOfProduct(product.Value);
			Building origin = origins[0];
			if (origin.moduleOwner != null)
			{
				ModuleOwner moduleOwner;
				RegionZone preferredZone;
				// Modules aim first at the parent product's production zone in the goal region,
				// else at the goal's own production zone.
				if (parentProduct.Value == null || !state.player.zones.TryGetProductionZone(productGoalZone.Value.region, parentProduct.Value, out preferredZone))
				{
					preferredZone = productGoalZone.Value;
				}

				// Failing a module in the preferred zone, a raw resource origin is built
				// standalone there before other zones are tried for a module.
				if (preferredZone.CanBuildModule(origin, preferredZone.lastWarehouse, out moduleOwner))
				{
					whatToBuild.Value = origin.moduleOwner.modulePrefab;
					this.moduleOwner.Value = moduleOwner.building;
					whereToBuild.Value = preferredZone;
				}
				else if (isRawResource && preferredZone.CanBuild(origin))
				{
					whatToBuild.Value = origin;
					whereToBuild.Value = preferredZone;
				}
				else
				{
					foreach (RegionZone zone in zones)
					{
						if (zone.CanBuildModule(origin, zone.lastWarehouse, out moduleOwner))
						{
							whatToBuild.Value = origin.moduleOwner.modulePrefab;
							this.moduleOwner.Value = moduleOwner.building;
							whereToBuild.Value = zone;
							break;
						}
					}
				}
			}

			// No module buildable. Check if we can build the product as a producer.
			if (whatToBuild.Value == null)
			{
				// The producer fallback walks the ranked list, so the highest-ranked zone that can
				// build the origin wins.
				foreach (RegionZone zone in zones)
				{
					if (zone.CanBuild(origin))
					{
						whatToBuild.Value = origin;
						whereToBuild.Value = zone;
						break;
					}
				}
			}

			ListPool<RegionZone>.Return(zones);
			bool wasSuccessful = (whatToBuild.Value != null && whereToBuild.Value != null);
			// Putting on hold happens only on failure; a goal that can't be held still makes the
			// task fail.
			if (!wasSuccessful && CanPutGoalOnHold(state.player, productGoal.Value))
			{
				this.state.Value.PutProductGoalOnHold(productGoal.Value);
			}
			if (!wasSuccessful)
			{
				return TaskStatus.Failure;
			}
			return TaskStatus.Success;
		}
	}
}
