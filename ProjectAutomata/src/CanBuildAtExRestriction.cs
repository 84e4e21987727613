/*
 * Checks whether a building whose footprint must sit partly on water can be placed.
 * ValidatePlacement checks the connection tiles first, when validateConnectionTiles is set. It
 * then checks the footprint tiles grouped by topology tag. Tiles tagged waterTag must be water of
 * at least minimumWaterDepth. Tiles tagged partialWaterTag are judged by block state and partial
 * water. Untagged tiles are checked only when validateAffectedTilesWithNoTag is set. Every pass
 * clears and refills the shared _tilesToValidate list, so two validations on the same asset must
 * not run at once.
 */
namespace ProjectAutomata;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Can Build At (Water)", menuName = "Rise of Industry/Restrictions/Can Build At (Water)")]
public class CanBuildAtExRestriction : BuildingPlacementRestriction
{
    // Methods
    public override BuildingValidationResponse ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles, SettlementTier tier)
    {
        BuildingTopology topology = prefab.topology;
        // A connection-tile failure rejects the placement before any footprint tile is looked at.
        if (this.validateConnectionTiles && !this.ValidateConnectionTiles(tile, rotation, topology)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        if (!this.ValidateAffectedTiles(tile, rotation, topology)) {
            return BuildingValidationResponse.CANNOT_PLACE;
        }
        return BuildingValidationResponse.VALID;
    }

    public override string GetValidationError()
    {
        try {
            // A {0} placeholder in the validation text receives minimumWaterDepth. If formatting
            // throws, for example on a malformed or null format string, the base class message is
            // used instead.
            return string.Format(validationError, this.minimumWaterDepth);
        } catch {
            return base.GetValidationError();
        }
    }

    /// <summary>
    /// Rejects the placement if any connection tile is blocked for networks, lies on a network that
    /// cannot be demolished, or holds a bridge or tunnel entrance. Every network in the manager's
    /// dictionary is tested against every connection tile.
    /// </summary>
    private bool ValidateConnectionTiles(int tile, Direction rotation, BuildingTopology topology)
    {
        this._tilesToValidate.Clear();
        topology.GetConnectionTiles(this._tilesToValidate, tile, rotation);
        World world = ManagerBehaviour<World>.instance;
        List<ConnectivityNetwork> networkEntities = ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities;
        foreach (int connectionTile in this._tilesToValidate) {
            if (world.block.IsBlocked(connectionTile, BlockReason.CantBuildNetwork)) {
                return false;
            }
            foreach (ConnectivityNetwork network in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks.Values) {
                if (network.At(connectionTile) && !network.canBeDemolished) {
                    return false;
                }
                TunnelBridgeModule module = network.realityLayer.GetModule<TunnelBridgeModule>();
                // The Unity truth test is false for a missing or destroyed module, so networks
                // without a TunnelBridgeModule face only the demolition check.
                if (module && module.HasBridgeOrTunnelEntrance(connectionTile)) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs up to three tag-based passes over the footprint and returns false at the first tile
    /// that breaks its pass's rule.
    /// </summary>
    private bool ValidateAffectedTiles(int tile, Direction rotation, BuildingTopology topology)
    {
        WorldWater water = World.Water;
        WorldBlock block = World.Block;
        this._tilesToValidate.Clear();
        topology.GetAffectedTilesWithTag(tile, rotation, this.waterTag, this._tilesToValidate);
        foreach (int affectedTile in this._tilesToValidate) {
            // A water-tagged tile fails if it is land, is shallower than minimumWaterDepth, or is
            // blocked for resources on water. For example, with minimumWaterDepth 2 a tile of
            // depth 1 rejects the whole placement.
            if ((!water.IsWater(affectedTile) || (water.GetWaterDepth(affectedTile) < this.minimumWaterDepth)) || block.IsBlocked(affectedTile, BlockReason.CantBuildResourceOnWater)) {
                return false;
            }
        }
        this._tilesToValidate.Clear();
        topology.GetAffectedTilesWithTag(tile, rotation, this.partialWaterTag, this._tilesToValidate);
        foreach (int affectedTile in this._tilesToValidate) {
            // A tile blocked for building is still accepted if it is partially water; it fails
            // only when it is both blocked and not partially water.
            if (block.IsBlocked(affectedTile, BlockReason.CantBuild) && !water.IsPartiallyWater(affectedTile)) {
                return false;
            }
        }
        if (this.validateAffectedTilesWithNoTag) {
            this._tilesToValidate.Clear();
            topology.GetAffectedTilesWithNoTag(tile, rotation, this._tilesToValidate);
            foreach (int affectedTile in this._tilesToValidate) {
                if (block.IsBlocked(affectedTile, BlockReason.CantBuild)) {
                    return false;
                }
            }
        }
        return true;
    }

    // Fields
    [FormerlySerializedAs("_minimumWaterDepth")]
    public int minimumWaterDepth;
    [FormerlySerializedAs("_validateConnectionTiles")]
    public bool validateConnectionTiles = true;
    [FormerlySerializedAs("_validateAffectedTilesWithNoTag")]
    public bool validateAffectedTilesWithNoTag = true;
    [FormerlySerializedAs("_waterTag"), NonLocalizedField]
    public string waterTag = "Water";
    [NonLocalizedField]
    public string partialWaterTag = "PartialWater";
    /// <summary>
    /// Scratch list reused by every pass and every call to avoid allocation; it is cleared before
    /// each fill.
    /// </summary>
    private readonly List<int> _tilesToValidate = new List<int>();
}
