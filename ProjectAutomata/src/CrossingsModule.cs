/*
 * Restricts where this network may cross other networks. When the world is ready, it collects
 * every other network that cannot be built on top, together with that network's tunnel-bridge
 * module, which may be null. CanConnect tests the link mask against each collected network present
 * at both tiles and then defers to the base check. A crossing passes only over a tile with no
 * connection, over a straight that shares no direction with the new link, or over a dead end not
 * in line with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

public class CrossingsModule : ConnectivityNetworkLayerModule, IWorldReadyListener
{
    private List<ConnectivityNetwork> _otherNetworks = new List<ConnectivityNetwork>();
    private Dictionary<ConnectivityNetwork, TunnelBridgeModule> _tunnelBridgeModules = new Dictionary<ConnectivityNetwork, TunnelBridgeModule>();
    
    public bool allowDiagonalIntersections;
    public bool canCrossNonDemolishableNetwork;

    public override void Initialize(bool isLoadedFromSavegame)
    {
    }

    public override bool CanConnect(int fromTile, int toTile)
    {
        if (_otherNetworks == null)
            return true;

        var tileConnectivity = Tile.GetConnectivity(fromTile, toTile);
        // The same mask, computed from fromTile toward toTile, is tested at both ends.
        return ValidateTileConnectivity(fromTile, tileConnectivity) && ValidateTileConnectivity(toTile, tileConnectivity) && base.CanConnect(fromTile, toTile);
    }

    private bool ValidateTileConnectivity(int tile, byte tileConnectivity)
    {
        foreach (var network in _otherNetworks)
        {
            if (!network.realityLayer.At(tile, true)) continue;

            // Masks of 16 and above carry a bit beyond the four cardinal bits, which marks a
            // diagonal link.
            if (!allowDiagonalIntersections && tileConnectivity >= 0b0001_0000)
                return false;

            if (!canCrossNonDemolishableNetwork && !network.canBeDemolished)
                return false; // Can not build road through non demolished object
            
            TunnelBridgeModule tunnelBridgeModule;
            if (_tunnelBridgeModules.TryGetValue(network, out tunnelBridgeModule) && tunnelBridgeModule != null && tunnelBridgeModule.HasBridgeOrTunnelEntrance(tile))
                return false;

            var otherTileConnectivity = network.realityLayer.GetConnectivity(tile);
            // A tile without ordinary connectivity can still lie under a bridge, so the bridge
            // direction is used instead, or 0 when there is no module.
            if (otherTileConnectivity == 0)
                otherTileConnectivity = tunnelBridgeModule?.GetBridgeDirectionAtTile(tile) ?? 0;
            
            if (!IsIntersectionAllowed(tileConnectivity, otherTileConnectivity))
                return false;
        }

        return true;
    }

    private bool IsIntersectionAllowed(byte tileConnectivity, byte otherNetworkConnectivity)
    {
        var otherTileJunctionState = ConnectivityUtils.GetJunctionState(otherNetworkConnectivity);
        if (otherTileJunctionState == JunctionState.STRAIGHT)
        {
            // Block any intersection which would block the road from 45° turns
            if ((otherNetworkConnectivity & tileConnectivity) != 0)
                return false;
            // A straight that carries any of the diagonal bits, SouthEast through NorthEast, is
            // never crossed.
            for (var dir = Direction.SouthEast; dir <= Direction.NorthEast; dir++)
            {
                if ((otherNetworkConnectivity & (1 << (int) dir)) != 0)
                    return false;
            }
        }
        else if (otherTileJunctionState == JunctionState.DEAD_END)
        {
            // Block any intersection in direction of the dead end
            // Direction is simply Log2(otherNetworkConnectivity) as enum values correspond to 2^i 
            var direction = (Direction) (byte) Mathf.Log(otherNetworkConnectivity, 2);
            // Adds the reverse of the dead end's direction, so the new link may use neither. For
            // example, mask 0b0100 gives direction 2, and the bit of its inverse is set too.
            var connectivity = Tile.ConnectivitySetDir(otherNetworkConnectivity, Tile.InvertDirection(direction));

            if ((connectivity & tileConnectivity) != 0)
                return false;
        }
        else if (otherTileJunctionState != JunctionState.NO_CONNECTION)
        {
            return false;
        }

        return true;
    }
    
    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        foreach (var other in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
        {
            if (other == network || other.canBeBuiltOnTop)
                continue;

            this._otherNetworks.Add(other);

            var tunnelBridgeModule = other.realityLayer.GetModule<TunnelBridgeModule>();
            this._tunnelBridgeModules[other] = tunnelBridgeModule;
        }
    }
}

}
