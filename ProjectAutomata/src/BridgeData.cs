/*
 * Describes one bridge on a named connectivity network by the world positions of its two ramp
 * tiles and of the tile one step past each ramp, along with its tier and one-way data. The
 * constructor always fills in two-way data, and callers such as BridgeDataHelper overwrite the
 * one-way fields afterward. Equality and hashing use only the network name and the two ramp
 * positions, so two values that differ only in road positions, tier or one-way data compare equal.
 */
using System;

namespace ProjectAutomata {
	[Serializable]
	public struct BridgeData : IEquatable<BridgeData> {
		public string networkName;
		public SerializableVector3 rampOnePos;
		public SerializableVector3 rampTwoPos;
		public SerializableVector3 roadOnePos;
		public SerializableVector3 roadTwoPos;
		public byte oneWayDirection;
		public ConnectivityNetworkTierType tierType;
		public byte tier;
		public bool isOneWay { get { return tierType == ConnectivityNetworkTierType.OneWay; } }

		public BridgeData(string networkName, Int2 rampTiles, byte tier) {
			this.networkName = networkName;
			rampOnePos = (SerializableVector3)Tile.GetPosition(rampTiles.x);
			rampTwoPos = (SerializableVector3)Tile.GetPosition(rampTiles.y);
			
			// Each road tile is one move from its ramp along the non-adjacent direction taken
			// between the two ramps, with the argument order swapped for the second ramp.
			byte dir1 = Tile.GetDirectionNonAdjacent(rampTiles.y, rampTiles.x);
			byte dir2 = Tile.GetDirectionNonAdjacent(rampTiles.x, rampTiles.y);
			int roadTile1 = Tile.Move(rampTiles.x, (Direction)dir1);
			int roadTile2 = Tile.Move(rampTiles.y, (Direction)dir2);
			
			roadOnePos = (SerializableVector3)Tile.GetPosition(roadTile1);
			roadTwoPos = (SerializableVector3)Tile.GetPosition(roadTile2);
			
			oneWayDirection = 0;
			
			tierType = ConnectivityNetworkTierType.TwoWay;
			this.tier = tier;
		}

		/// <summary>
		/// Returns 0 when the named network or its tunnel-bridge module is absent.
		/// </summary>
		public double CalculateCost() {
			ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
			if (network) {
				TunnelBridgeModule module = network.realityLayer.GetModule<TunnelBridgeModule>();
				if (module) {
					return module.CalculateWormholeCost(Tile.GetIndex((UnityEngine.Vector3)rampOnePos), Tile.GetIndex((UnityEngine.Vector3)rampTwoPos), WormholeType.BRIDGE);
				}
			}
			return 0;
		}
		
		public bool Equals(BridgeData other) {
			return string.Equals(networkName, other.networkName) && rampOnePos.Equals(other.rampOnePos) && rampTwoPos.Equals(other.rampTwoPos);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) {
				return false;
			}

			return obj is BridgeData && Equals((BridgeData) obj);
		}

		public override int GetHashCode() {
			unchecked {
				int hashCode = (networkName != null ? networkName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ rampOnePos.GetHashCode();
				hashCode = (hashCode * 397) ^ rampTwoPos.GetHashCode();
				return hashCode;
			}
		}
	}
}
