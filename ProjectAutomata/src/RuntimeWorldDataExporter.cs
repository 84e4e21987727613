/*
 * Builds a new WorldData object from the live game state held by the World, State, RegionManager,
 * BuildingManager, SettlementManager and ConnectivityNetworkManager singletons. ExportWorld fills
 * it one section at a time, and each step writes only its own fields. Buildings get fresh guid
 * strings, and every link between exported buildings refers to those guids. Connectivity networks
 * are split into lists of tiles by owner, with state and player roads merged under one "State"
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata 
{
	public class RuntimeWorldDataExporter
	{
		public static WorldData ExportWorld() 
		{
			var exported = ScriptableObject.CreateInstance<WorldData>();
			ExportTerrain(exported);
			ExportResources(exported);
			ExportRegions(exported);
			ExportBuildings(exported);
			ExportRoads(exported);
			ExportAdditionalConnections(exported);
			ExportStateConnections(exported);
			return exported;
		}

		private static void ExportStateConnections(WorldData exported)
		{
			exported.stateConnections = State.instance.stateConnections.ToArray();
		}

		private static void ExportTerrain(WorldData exported) 
		{
			exported.height = World.instance.height.GetHeightData().ToArray();
			exported.water = World.instance.water.GetWaterData().ToArray();
			// Each biome value is cast to a byte one element at a time, in the order the
			// collection enumerates.
			exported.biomes = World.instance.biomes.biomes.Cast<byte>().ToArray();
		}
		
		private static void ExportResources(WorldData exported)
		{
			// Entries that convert to false, as destroyed Unity objects do, are skipped.
			exported.resources = World.instance.resourceNodes.resourceNodes
				.Where(resource => resource)
				.Select(resource => new WorldData.ExportedResource
				{
					prefab = resource.prefab,
					tile = Tile.GetIndex(resource.transform.position)
				})
				.ToArray();
		}

		private static void ExportRegions(WorldData exported)
		{
			exported.regions = RegionManager.instance.regions
				.Select(region => {
					// The settlement fields keep their defaults unless the region has a
					// settlement, so hasSettlement stays false for a region without one.
					var er = new WorldData.ExportedRegion
					{
						center = region.center,
						tiles = region.tiles.ToArray()
					};
					var settlement = region.settlement;
					if (settlement) {
						er.hasSettlement = true;
						er.settlementName = settlement.settlementName;
						er.settlementPopulation = settlement.population;
						er.settlementType = settlement.type;
						er.config = settlement.config;
					}
					er.sites = region.resourceSites
						.Select(site => new WorldData.ExportedResourceSite 
						{
							resource = site.resource,
							center = site.center,
							amount = site.resourceAmount,
							nodeTiles = site.nodes.Select(node => Tile.GetIndex(node.transform.position)).ToArray()
						})
						.ToArray();
					return er;
				})
				.ToArray();
		}
		
		private static void ExportBuildings(WorldData exported) 
		{
			// These maps link live buildings and exported entries in both directions, so the
			// second pass can turn module owners and job destinations into guids.
			var guidToBuilding = new Dictionary<string, Building>();
			var buildingToExported = new Dictionary<Building, WorldData.ExportedBuilding>();
			
			exported.buildings = BuildingManager.instance.buildingsList.Where(FilterBuilding).Select(building =>
			{
				// The guid is made anew on every export, so it only identifies the building within
				// this WorldData.
				var exportedBuilding = new WorldData.ExportedBuilding {
					guid = Guid.NewGuid().ToString(),
					prefab = building.prefab,
					tile = Tile.GetIndex(building.transform.position),
					rotation = Tile.GetDirection(building.transform.rotation)
				};
				
				guidToBuilding[exportedBuilding.guid] = building;
				buildingToExported[building] = exportedBuilding;

				var settlement = building.buildingOwner as Settlement;
				if (settlement) 
				{
					exportedBuilding.settlement = settlement.settlementName;
				}

				// A name is stored only for buildings that have no BuildingNameGenerator in their
				// children.
				if (!building.GetComponentInChildren<BuildingNameGenerator>())
				{
					exportedBuilding.nameOverride = building.buildingName;
				}

				var recipeUser = building.GetComponent<RecipeUser>();
				if (recipeUser) {
					exportedBuilding.recipe = recipeUser.currentRecipe;
				}

				// Only buildings owned by the active player at export time get a context and
				// manual destinations below.
				if (building.buildingOwner == Player.activeActor) {
					exportedBuilding.playerOwned = true;
				}
				
				return exportedBuilding;
			}).ToArray();
			
			// This second pass runs after ToArray, so every exported building already has its
			// guid.
			foreach (var exportedBuilding in exported.buildings) 
			{
				if (!exportedBuilding.playerOwned) 
				{
					continue;
				}
				
				var buildingObject = guidToBuilding[exportedBuilding.guid];
				
				var module = buildingObject.GetComponent<Module>();
				if (module) {
					// The module owner's building must also be exported, since the dictionary
					// indexer is used; its guid becomes this building's context.
					var moduleOwner = buildingToExported[module.moduleOwner.building];
					exportedBuilding.context = moduleOwner.guid;
				}

				var manualDestinationManager = buildingObject.GetComponent<ManualDestinationManager>();
				if (manualDestinationManager) {
					// ToArray copies the pooled list before it goes back to the pool, so the
					// stored array never shares it.
					var sourceJobs = ListPool<WorldData.ExportedJob>.Get();
					foreach (var job in manualDestinationManager.slots) 
					{
						if (job.destination == null) 
						{
							continue;
						}

						var destinationBuilding = job.destination;
						// This Unity check also skips destinations that have been destroyed.
						if (destinationBuilding) 
						{
							sourceJobs.Add(new WorldData.ExportedJob
							{
								origin = exportedBuilding.guid,
								destination = buildingToExported[destinationBuilding.building].guid,
								product = job.product
							});
						}
					}

					exportedBuilding.manualDestinations = sourceJobs.ToArray();
					ListPool<WorldData.ExportedJob>.Return(sourceJobs);
				}
			}

			// This is important to avoid a bug in the load code.
			// the context of a building should ALWAYS be loaded before the building itself
			// otherwise the module will save itself as its own base building when loading since
			// it cannot find the base building
			Array.Sort(exported.buildings, (x, y) =>
			{
				// Player buildings with a context go after those without, and non-player buildings
				// come first.
				if (x.playerOwned && y.playerOwned)
				{
					// false sorts before true, so a building without a context comes first: if x
					// has a context and y has none, true.CompareTo(false) is 1 and x moves after
					// y.
					return (!string.IsNullOrEmpty(x.context)).CompareTo(!string.IsNullOrEmpty(y.context));
				}

				if (x.playerOwned)
				{
					return 1;
				}
				if (y.playerOwned)
				{
					return -1;
				}
				return 0;
			});
		}

		private static bool FilterBuilding(Building building)
		{
			if (building.GetComponent<StateBuilding>())
			{
				return false;
			}
			return true;
		}

		private static void ExportRoads(WorldData exported)
		{
			exported.roads = GetNetworkRoads(ConnectivityNetworks.Road);
		}

		private static WorldData.ExportedRoadList[] GetNetworkRoads(ConnectivityNetwork network)
		{
			var allRoads = network.realityLayer.GetAllTiles().ToArray();

			var results = new List<WorldData.ExportedRoadList>();

			var stateRoads = GetRoads(State.instance, allRoads, network);
			var playerRoads = GetRoads(Player.activeActor, allRoads, network);
			// Player roads are appended after state roads, and tiers and connectivity are joined
			// the same way, so the three arrays stay aligned by index.
			stateRoads.roads = stateRoads.roads.Concat(playerRoads.roads).ToArray();
			stateRoads.tiers = stateRoads.tiers.Concat(playerRoads.tiers).ToArray();
			stateRoads.connectivity = stateRoads.connectivity.Concat(playerRoads.connectivity).ToArray();
			stateRoads.settlement = "State";

			results.Add(stateRoads);

			// The null actor selects tiles with no owner, and this entry's settlement name stays
			// unset.
			var neutralRoads = GetRoads(null, allRoads, network);
			results.Add(neutralRoads);

			
			foreach (var settlement in SettlementManager.instance.settlements)
			{
				var settlementRoads = GetRoads(settlement, allRoads, network);
				settlementRoads.settlement = settlement.settlementName;
				results.Add(settlementRoads);
			}

			return results.ToArray();
		}

		private static void ExportAdditionalConnections(WorldData exported)
		{
			var additionalConnections = new List<WorldData.ExportedAdditionalConnections>();
			foreach (var network in ConnectivityNetworkManager.instance.networkEntities)
			{
				if (network == ConnectivityNetworks.Road)
				{
					continue;
				}

				additionalConnections.Add(new WorldData.ExportedAdditionalConnections
				{
					network = network.networkName,
					connections = GetNetworkRoads(network)
				});
			}

			exported.additionalConnections = additionalConnections.ToArray();
		}

		private static WorldData.ExportedRoadList GetRoads(IActor actor, int[] allRoads, ConnectivityNetwork network)
		{
			var layer = network.realityLayer;

			var tierModule = layer.GetComponent<TierModule>();

			// Without a TierModule, tiers is empty even when roads is not.
			var filteredRoads = allRoads.Where(r => layer.GetOwner(r) == actor).ToArray();
			return new WorldData.ExportedRoadList
			{
				roads = filteredRoads,
				tiers = tierModule ? filteredRoads.Select(road => (int)tierModule.GetTier(road)).ToArray() : new int[0],
				connectivity = filteredRoads.Select(r => layer.GetConnectivity(r)).ToArray()
			};
		}
		
	}
}
