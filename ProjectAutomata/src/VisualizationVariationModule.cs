/*
 * Lets a network layer draw each tile from one of several visualization lists, chosen per tile by
 * a tile-seeded random number. Prefabs are registered under keys with the entry index in the low 8
 * bits and the list index above them. ApplyVisualizationState ORs the chosen list index into those
 * upper bits.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class VisualizationVariationModule : ConnectivityNetworkLayerModule
    {
        public List<ConnectivityNetworkVisualizationList> visualizationLists;

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            base.RegisterVisualizationStates(viz);
            if (visualizationLists.Count == 0)
            {
                return;
            }

            var defaultList = visualizationLists[0].GetVisualizations();
            for (var j = 0; j < visualizationLists.Count; j++)
            {
                var visualizations = visualizationLists[j].GetVisualizations();
                for (var i = 0; i < visualizations.Count; i++)
                {
                    var visPrefab = visualizations[i];
                    if (!visPrefab)
                    {
                        // A missing entry falls back to the same entry of the first list.
                        visPrefab = defaultList[i];
                    }

                    if (visPrefab)
                    {
                        // Entry 3 of list 2 gets the key 3 | 2<<8 = 515.
                        var connIndex = (ulong)i | ((ulong)j << 8);
                        viz.RegisterVisualizationPrefab(connIndex, visPrefab);
                    }
                }
                ListPool<GameObject>.Return(visualizations);
            }
        }

        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            var index = VisualizationProvider.RandomInt(tile) % visualizationLists.Count;
            return value | ((ulong)index << 8);
        }
    }
}
