/*
 * Clears a buildable-over network from tiles this network takes and can put it back when those
 * tiles are freed. Once the networks are initialized, it picks another network that can be built
 * on top; with several, the last one in the manager's list wins. After each placement the other
 * layer's tile is removed, and its connectivity is saved first when restoreDemolishedTiles is set.
 * When this network later removes the tile, the saved connectivity is placed back and forgotten.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{

public class DemolishOtherNetworksModule : ConnectivityNetworkLayerModule
{
    public bool restoreDemolishedTiles;
    
    private ConnectivityNetworkLayer _demolishableLayer;
    private Dictionary<int, byte> _removedTiles = new Dictionary<int, byte>();

    public override void Initialize(bool isLoadedFromSavegame)
    {
        ManagerBehaviour<ConnectivityNetworkManager>.instance.networksInitialized  += OnNetworksInitialized;
    }

    public override void OnPostPlacePath(ref List<int> path, ref byte[] connectivity, IActor owner = null)
    {
        if(!_demolishableLayer)
            return;
        
        // Recording must come before the removal loop below, since removal clears the connectivity
        // being saved.
        if(restoreDemolishedTiles)
        {
            for (int i = 0; i < path.Count; i++)
            {
                var tile = path[i];
                if (!_demolishableLayer.At(tile)) continue;
                _removedTiles[tile] = _demolishableLayer.GetConnectivity(tile);
            }
        }
        
        for (int i = 0; i < path.Count; i++)
        {
            var tile = path[i];
            //remove
            _demolishableLayer.Remove(tile, true);
        }
    }

    public override void OnPostPlace(int tile, byte connectivity, IActor owner = null)
    {
        if (!_demolishableLayer)
            return;

        if (restoreDemolishedTiles && _demolishableLayer.At(tile))
        {
            _removedTiles[tile] = _demolishableLayer.GetConnectivity(tile);
        }
        _demolishableLayer.Remove(tile, true);
    }

    public override void OnPostRemove(int tile, byte prevConnectivity)
    {
        if(!_demolishableLayer) return;

        if (!restoreDemolishedTiles) return;
        if (_removedTiles.TryGetValue(tile, out var restoredConnectivity))
        {
            if(!World.Block.IsBlocked(tile,BlockReason.GroundLayer))//don't restore under bridge
                _demolishableLayer.Place(tile, null, restoredConnectivity);
            // The entry is dropped even when restoring was skipped, so a later removal will not
            // restore it.
            _removedTiles.Remove(tile);
        }
    }

    private void OnNetworksInitialized()
    {
        // Unsubscribes right away so the scan runs only once.
        ManagerBehaviour<ConnectivityNetworkManager>.instance.networksInitialized  -= OnNetworksInitialized;
        foreach(var net in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
        {
            if(net==network || !net.canBeBuiltOnTop)
                continue;
            _demolishableLayer = net.realityLayer;
        }
    }
}

}
