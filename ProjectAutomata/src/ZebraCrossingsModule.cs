/*
 * Adds zebra-crossing variants to a road layer through a 4-bit visualization field: the lowest bit
 * marks a crossing and the three above it hold a direction value. ApplyVisualizationState sets the
 * field on urban straight segments of the required tier next to an intersection and clears it on
 * other connected tiles. RegisterVisualizationStates registers matching prefab keys, with one-way
 * variants when a OneWayTraversabilityModule exists. Initialize fetches both helper modules, so it
 * must run first.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ZebraCrossingsModule : ConnectivityNetworkLayerModule
    {
        public ConnectivityNetworkVisualizationList visualizations;
        public ConnectivityNetworkVisualizationList oneWayVisualizations;
        public int requiredTier;
        private OneWayTraversabilityModule _onewWayModule;
        private TierModule _tierModule;
        /// <summary>
        /// With an offset of 10, the mask covers bits 10 to 13.
        /// </summary>
        public ulong visualizationMask => 0xFUL << visualizationStateOffset;

        private int visualizationStateOffset => visualizationStateOffsets[0];
        public override int visualizationBits => 4;

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            var vis = visualizations.GetVisualizations();
            for (var i = 0; i < vis.Count; i++)
            {
                // Entry i stands for direction i. Its key is the straight segment through i and
                // its opposite, plus the crossing bit, plus i in the direction bits. The first
                // prefab registered for a key wins.
                var connectivity = Tile.GetConnectivity((byte)i);
                // also allow non-existant connectivity here so that we don't need two visualization lists for many cases
                var state = (ulong)(connectivity | Tile.GetConnectivity(Tile.InvertDirection((byte)i))); // segment
                state |= (ulong)1 << visualizationStateOffset;
                state |= (ulong)(byte)i << visualizationStateOffset + 1;
                if(!viz.HasVisualization(state))
                    viz.RegisterVisualizationPrefab(state, vis[i]);
            }

            if (_onewWayModule)
            {
                var oneWayVis = oneWayVisualizations.GetVisualizations();
                _onewWayModule.GetVisualizationStateOffsets(out var oneWayStateOffset, out _);
                for (var i = 0; i < oneWayVis.Count; i++)
                {
                    // The one-way list holds two entries per direction: entries 0 and 1 are
                    // direction 0, entries 2 and 3 direction 1.
                    var lowerDirForList = (byte)(i / 2);
                    var connectivity = Tile.GetConnectivity(lowerDirForList);
                    // add other direction even if it doesn't exist
                    connectivity |= Tile.GetConnectivity(Tile.InvertDirection(lowerDirForList));
                    var state = (ulong)connectivity | ((ulong)1 << oneWayStateOffset);
                    state |= (ulong)1 << visualizationStateOffset;
                    state |= (ulong)lowerDirForList << visualizationStateOffset + 1;
                    if (!viz.HasVisualization(state))
                        viz.RegisterVisualizationPrefab(state, oneWayVis[i]);

                    // Odd entries take the opposite one-way direction, so the direction bit uses
                    // the inverted direction.
                    if (i % 2 != 0)
                        lowerDirForList = Tile.InvertDirection(lowerDirForList);
                    state |= (ulong)1 << oneWayStateOffset + 1; // if enabled
                    state |= (ulong)1 << lowerDirForList + oneWayStateOffset + 2; // direction if enabled
                    if (!viz.HasVisualization(state))
                        viz.RegisterVisualizationPrefab(state, oneWayVis[i]);
                }
            }
        }

        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            var active = false;
            var connectivity = layer.GetConnectivity(tile);
            // Without a SettlementManager the comparison is false, and no crossing is drawn.
            if (ManagerBehaviour<SettlementManager>.instance?.IsUrbanArea(tile) ==
                true && _tierModule.GetTier(tile) == requiredTier)
            {
                var list = Tile.GetDirsFromConnectivity(connectivity);
                // Two directions that differ by two form a straight segment.
                if (list.Length == 2 && Mathf.Abs((byte)list[0] - (byte)list[1]) == 2)
                {
                    // long path, check for opposite intersections
                    var intersections = 0;
                    for (var i = 0; i < list.Length; i++)
                    {
                        if (layer.IsIntersection(Tile.Move(tile, list[i])))
                        {
                            active = true;
                            // Direction values are ORed, not single bits: with directions 0 and 2
                            // and an intersection only at 2, the field value is 2.
                            intersections |= (byte)list[i];
                        }
                    }

                    if (active)
                    {
                        value |= (ulong)1 << visualizationStateOffset;
                        value |= (ulong)intersections << visualizationStateOffset + 1;
                    }
                }
            }

            // Connected tiles without a crossing get the whole field cleared; tiles with no
            // connectivity are returned unchanged.
            if (connectivity > 0 && !active)
            {
                value &= ~visualizationMask;
            }

            return value;
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
            _onewWayModule = layer.GetComponent<OneWayTraversabilityModule>();
            _tierModule = layer.GetComponent<TierModule>();
        }
    }
}
