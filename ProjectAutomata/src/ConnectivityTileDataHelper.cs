/*
 * Builds serializable per-tile records of the connectivity networks (such as roads or rails) that
 * occupy a tile. Each record holds the tile's connectivity, tier, one-way direction and whether
 * the tile is a connection tile of one of the active player's buildings. The helper copies the
 * manager's network list when it is constructed or when RefreshNetworks is called, so networks
 * added later are not seen until the next refresh. ConnectivityTileData can later price itself
 * from its network's placement cost, tier multiplier and optional tech discount.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class ConnectivityTileDataHelper
	{
		private List<ConnectivityNetwork> _connectivityNetworks = new List<ConnectivityNetwork>();

		public ConnectivityTileDataHelper()
		{
			RefreshNetworks();
		}

		public void RefreshNetworks()
		{
			_connectivityNetworks.Clear();
			
			// Without a network manager, the list stays empty and every lookup returns an empty
			// list.
			if (!ManagerBehaviour<ConnectivityNetworkManager>.instance) return;

			foreach (var networkName in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Keys)
			{
				_connectivityNetworks.Add(ManagerBehaviour<ConnectivityNetworkManager>.instance.networks[networkName]);
			}
		}
		
		/// <summary>
		/// The returned list comes from ListPool and passes to the caller. It holds one entry per
		/// network present on the tile, skipping networks not marked suitableForBlueprint unless
		/// onlySuitableForBlueprints is false.
		/// </summary>
		public List<ConnectivityTileData> GetDataForTileIgnoringModules(int tile, bool onlySuitableForBlueprints = true)
		{
			List<ConnectivityTileData> data = ListPool<ConnectivityTileData>.Get();
			
			foreach (var network in _connectivityNetworks)
			{
				if(onlySuitableForBlueprints && !network.suitableForBlueprint) continue;
				
				var layer = network.realityLayer;

				if (layer.At(tile, true))
				{
					var networkType = layer.GetConnectivity(tile);
					var parseData = new ConnectivityTileData(network.networkName, networkType, tile);

					var tierModule = layer.GetModule<TierModule>();
					if (tierModule != null)
					{
						parseData.tier = tierModule.GetTier(tile);
					}
					parseData.isBuildingTile = IsPlayerBuildingConnectionTile(tile);
					
					// Only direction index 0 is checked for one-way traversal.
					var directionIndex = (byte) 0;

					var oneWayModule = layer.GetModule<OneWayTraversabilityModule>();
					if (oneWayModule != null)
					{	
						if (oneWayModule.IsOneWayTile(tile, directionIndex))
						{
							parseData.oneWayDirection = (byte)oneWayModule.GetOneWayDirection(tile, directionIndex);
							parseData.tierType = ConnectivityNetworkTierType.OneWay;
						}
					}

					data.Add(parseData);						
				}
			}
			return data;
		}

		/// <summary>
		/// Gathers the connection tiles of each building the active player owns, clearing the list
		/// for each building, and stops at the first match. The pooled list is returned on both
		/// exit paths.
		/// </summary>
		private bool IsPlayerBuildingConnectionTile(int tile)
		{
			var tilesTemp = ListPool<int>.Get();
			foreach (var building in Player.activeActor.buildings)
			{
				tilesTemp.Clear();
				var position = Tile.GetCoordinates(building.tile);
				foreach (var connection in building.connectionManager.connections)
				{
					connection.GetConnectionTiles(position.x,position.y, building.rotation, tilesTemp); 
				}

				foreach (var c in tilesTemp)
				{
					if (c == tile)
					{
						ListPool<int>.Return(tilesTemp);
						return true;
					}
				}
			}

			ListPool<int>.Return(tilesTemp);
			return false;
		}
	}
	
	[Serializable]
	public struct ConnectivityTileData
	{
		public string networkName;
		public byte tier;
		public byte connectivity;
		public SerializableVector3 position;
		public byte oneWayDirection;
		
		public ConnectivityNetworkTierType tierType;
		/// <summary>
		/// Derived from tierType, so a record counts as one-way only after
		/// GetDataForTileIgnoringModules sets it to OneWay.
		/// </summary>
		public bool isOneWayTile => tierType == ConnectivityNetworkTierType.OneWay;
		public bool isBuildingTile;
		
		public ConnectivityTileData(string networkName, byte connectivity, int tile)
		{
			this.networkName = networkName;
			this.connectivity = connectivity;
			// Stores the tile's world position, not its index.
			this.position = Tile.GetPosition(tile);
			tier = 0;
			oneWayDirection = 0;
			tierType = ConnectivityNetworkTierType.TwoWay;
			isBuildingTile = false;
		}

		/// <summary>
		/// Returns 0 if the network no longer exists. Otherwise it multiplies the placement cost by
		/// the tier's costModifier when the tier is in range (an out-of-range tier leaves the cost
		/// unchanged), then by the tech multiplier if requested. Example: base 10, tier modifier
		/// 1.5 and tech multiplier 0.8 give 12.
		/// </summary>
		public double CalculateCost(bool includeTechDiscount = false)
		{
			var network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
			var cost = 0d;

			if (!network)
			{
				return cost;
			}
			
			cost = network.realityLayer.GetPlacingNewTileCost();
			var tierModule = network.realityLayer.GetModule<TierModule>();
			
			if (tierModule)
			{
				if (tierModule.tiers.count > tier)
				{
					var tierConfig = tierModule.tiers[tier];
					cost *= tierConfig.costModifier;
				}
			}
			if (includeTechDiscount)
			{
				cost *= Player.activeActor.techTreeLogistics.GetNetworkCostMultiplier(network, tier);
			}
			return cost;
		}
	}
}
