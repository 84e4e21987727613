/*
 * Rejects a placement when any footprint tile is blocked for building. It also rejects one where
 * any connection tile is blocked for networks, lies on a network that cannot be demolished, or
 * holds a bridge or tunnel entrance. Footprint tiles come from the caller. Connection tiles are
 * computed from the prefab's topology into the reusable _connectionTiles list.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Can Build At", menuName = "Rise of Industry/Restrictions/Can Build At")]
public class CanBuildAtRestriction : BuildingPlacementRestriction
{
    // Fields
    private readonly List<int> _connectionTiles = new List<int>();

    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        if (!this.ValidateAffectedTiles(affectedTiles)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        if (!this.ValidateConnectionTiles(prefab, tile, rotation)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    /// <summary>
    /// An empty set passes, because the loop finds nothing blocked.
    /// </summary>
    private bool ValidateAffectedTiles(IEnumerable<int> affectedTiles)
    {
        foreach (int affectedTile in affectedTiles) {
            if (ManagerBehaviour<World>.instance.block.IsBlocked(affectedTile, BlockReason.CantBuild)) {
                return false;
            }
        }
        return true;
    }

    private bool ValidateConnectionTiles(Building prefab, int tile, Direction rotation)
    {
        BuildingTopology topology = prefab.topology;
        // Cleared before filling because the list is an instance field shared by every call.
        this._connectionTiles.Clear();
        topology.GetConnectionTiles(this._connectionTiles, tile, rotation);
        WorldBlock block = ManagerBehaviour<World>.instance.block;
        List<ConnectivityNetwork> networkEntities = ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities;
        foreach (int connectionTile in this._connectionTiles) {
            if (block.IsBlocked(connectionTile, BlockReason.CantBuildNetwork)) {
                return false;
            }
            // Every entry of the manager's networkEntities list is tested against each connection
            // tile, so the work grows with tiles times networks.
            foreach (ConnectivityNetwork network in networkEntities) {
                if (network.At(connectionTile) && !network.canBeDemolished) {
                    return false;
                }
                TunnelBridgeModule module = network.realityLayer.GetModule<TunnelBridgeModule>();
                // A network without a TunnelBridgeModule fails the Unity truth test and faces only
                // the demolition check.
                if (module && module.HasBridgeOrTunnelEntrance(connectionTile)) {
                    return false;
                }
            }
        }
        return true;
    }
}
