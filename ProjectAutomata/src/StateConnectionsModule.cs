using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
    /// <summary>
    /// implements some intricates of state connections, e.g. modifies render to compute direction sprite and
    /// saves / loads the connection state
    /// </summary>
    public class StateConnectionsModule : ConnectivityNetworkLayerModule
    {
        public ConnectivityNetworkVisualizationList visualizations;

        public bool isPreview;

        public override int visualizationBits
        {
            get { return 6; }
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            int prefabOffset = visualizationStateOffsets[0];

            List<GameObject> objects = visualizations.GetVisualizations();
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject obj = objects[i];
                if (obj != null)
                {
                    //note: prefabindex cannot be greater 15, so no
                    //troubles with the bit wrap
                    ulong prefabIndex = (ulong) i & 15;
                    prefabIndex |= ((ulong) i) << prefabOffset;
                    viz.RegisterVisualizationPrefab(prefabIndex, obj);
                }
            }

            ListPool.Return<GameObject>(objects);
        }

        /// <summary>
        /// Apply status of the state connection
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tile"></param>
        /// <param name="additional"></param>
        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            //fetch state connection
            Direction dir;
            bool available = State.instance.TryGetStateConnection(tile, out dir);
            
            bool build = PlaceStateConnectionBuildMode.instance.enabled;
            // A border tile with no connection yet shows a preview, so a connection can be placed
            // there.
            bool previewMode = !available && Tile.IsBorder(tile);

            //show this tile
            bool show = (
                !build && available
                || (build && available && !isPreview)
                || (build && previewMode && isPreview));

            if (!show)
                return value;

            if (!available)
                dir = Tile.GetBorderDir(tile);


            int connectivityOffset = visualizationStateOffsets[0];
            // This sets the connectivity bit for the connection's direction on top of the existing
            // low four bits.
            ulong connectivity = value & 0b1111 | ((ulong) 1 << ((byte) dir));
            value |= connectivity;

            //lock connectivity in the nonstatic state
            value |= (((ulong) (byte) dir << 4) | connectivity) << connectivityOffset;
            return value;
        }
    }
}
