/*
 * Collects BridgeData for every bridge that passes over a tile, across all connectivity networks.
 * The constructor and RefreshNetworks take a snapshot of the manager's networks and their
 * tunnel-bridge modules, so networks added later are not seen until RefreshNetworks runs again.
 * GetDataForTile asks each cached module for a bridge covering the tile and adds tier and one-way
 * data from the same network.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
	public class BridgeDataHelper {
		private List<ConnectivityNetwork> _connectivityNetworks = new List<ConnectivityNetwork>();
		private readonly List<TunnelBridgeModule> _bridgeModules = new List<TunnelBridgeModule>();
	
		public BridgeDataHelper() {
			RefreshNetworks();
		}
		public void RefreshNetworks() {
			_connectivityNetworks.Clear();
			_bridgeModules.Clear();

			// With no network manager the caches stay empty, so GetDataForTile returns an empty
			// list.
			if (!ManagerBehaviour<ConnectivityNetworkManager>.instance) {
				return;
			}
			
			foreach (string key in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Keys) {
				ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.networks[key];
				_connectivityNetworks.Add(network);
				TunnelBridgeModule module = network.realityLayer.GetModule<TunnelBridgeModule>();
				if (module) {
					_bridgeModules.Add(module);
				}
			}
		}
	
		public List<BridgeData> GetDataForTile(int tile) {
			List<BridgeData> bridge = ListPool<BridgeData>.Get();
		
			foreach (TunnelBridgeModule module in _bridgeModules) {
				ConnectivityNetwork network = module.network;
				if (module.TryGetBridgeBySegment(tile, out Int2 rampTiles)) {
					// The first ramp tile is the one queried for tier and one-way state, with
					// direction 0.
					int layer = rampTiles.x;
					byte tier = 0;
					TierModule tierModule = network.realityLayer.GetModule<TierModule>();
					if (tierModule) {
						tier = tierModule.GetTier(layer);
					}
					BridgeData bridgeData = new BridgeData(network.networkName, rampTiles, tier);
					int direction = 0;
					OneWayTraversabilityModule oneWayModule = network.realityLayer.GetModule<OneWayTraversabilityModule>();
					if (oneWayModule != null && oneWayModule.IsOneWayTile(layer, direction)) {
						bridgeData.oneWayDirection = (byte) oneWayModule.GetOneWayDirection(layer, direction);
						bridgeData.tierType = ConnectivityNetworkTierType.OneWay;
					}
					bridge.Add(bridgeData);
				}
			}
		
			return bridge;
		}
	}
}
