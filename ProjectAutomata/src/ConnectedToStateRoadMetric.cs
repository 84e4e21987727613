/*
 * Keeps only placements with at least one road connection tile already carrying a road owned by
 * the State, and such a placement scores 1. A placement with no such tile is discarded, as is any
 * placement while no State instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Connected To State Road")]
    public class ConnectedToStateRoadMetric : AiBuildingPlacementEvaluationMetric
    {
        /// <summary>
        /// This scratch list is shared by every call on this asset and cleared before each use; the
        /// evaluator locks the metric while it runs.
        /// </summary>
        private List<int> _connections = new List<int>();
        
        public override void Evaluate(Placement placement, 
            IActor owner,
            Building prefab,
            PlacementContext context,
            List<int> affectedTiles, 
            out PlacementEvaluation evaluation)
        {
            evaluation = default;

            var state = State.instance;
            
            if (state == null)
            {
                evaluation.discard = true;
                return;
            }

            var connectivityNetwork = ConnectivityNetworks.Road;
            
            _connections.Clear();
            prefab.topology.GetConnectionTiles(_connections, placement.tile, placement.rotation, connectivityNetwork.networkName);
            
            var layer = connectivityNetwork.realityLayer;
            
            for (int i = 0, len = _connections.Count; i < len; i++)
            {
                var connection = _connections[i];
                
                // Tiles without a road are skipped before the owner is asked.
                if (!layer.At(connection))
                {
                    continue;
                }

                if (layer.GetOwner(connection) != state)
                {
                    continue;
                }

                evaluation.score = 1f;
                return;
            }

            evaluation.discard = true;
        }
    }
}
