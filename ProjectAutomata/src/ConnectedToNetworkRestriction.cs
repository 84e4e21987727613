/*
 * Requires every connection tile that the building's topology assigns to the named network to lie
 * on that network already. The check is skipped, returning VALID, when the prefab has no
 * connection manager or no network named networkName exists.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Connected To Network", menuName = "Rise of Industry/Restrictions/Connected To Network")]
public class ConnectedToNetworkRestriction : BuildingPlacementRestriction
{
    // Fields
    [FormerlySerializedAs("_networkName"), NonLocalizedField]
    public string networkName;
    private List<int> _connectionTiles = new List<int>();

    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        if (prefab.connectionManager == null) {
            return BuildingValidationResponse.VALID;
        }
        // An unknown network name lets the placement through instead of blocking it.
        ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(this.networkName);
        if (network == null) {
            return BuildingValidationResponse.VALID;
        }
        BuildingTopology topology = prefab.topology;
        this._connectionTiles.Clear();
        // Only connection tiles for this network are gathered; if there are none, the loop does
        // not run and the placement is valid.
        topology.GetConnectionTiles(this._connectionTiles, tile, rotation, network: this.networkName);
        foreach (int connectionTile in this._connectionTiles) {
            if (!network.At(connectionTile)) {
                return BuildingValidationResponse.CANNOT_PLACE;
            }
        }
        return BuildingValidationResponse.VALID;
    }
}
