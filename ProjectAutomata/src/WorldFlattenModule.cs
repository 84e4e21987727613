/*
 * Keeps terrain visuals flat under this layer: tiles are flattened when placed and unflattened
 * when removed.
 */
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldFlattenModule : ConnectivityNetworkLayerModule
    {
        public override void Deserialize(BinaryReader reader)
        {
            // Reads nothing from the reader; after loading, it scans every world tile and flattens
            // each one the layer occupies.
            for (var tile = 0; tile < World.SizeIndex; tile++)
            {
                if (layer.At(tile))
                {
                    World.Visuals.SetFlat(tile, true);
                }
            }
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void OnPostPlace(int tile, byte connectivity, [CanBeNull] IActor owner = null)
        {
            World.Visuals.SetFlat(tile, true);
        }

        public override void OnPostRemove(int tile, byte prevConnectivity)
        {
            World.Visuals.SetFlat(tile, false);
        }
    }
}
