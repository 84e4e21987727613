/*
 * Scores house placements for settlements. A tile inside a residential block keeps a score of 1.
 * Any other tile starts at 0.5 and is then discarded, pushed to negative infinity, or lowered by
 * placeTilePenalty for each tile on its block path that is not yet road.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Within Residential Block")]
    public class WithinResidentialBlockMetric : AiBuildingPlacementEvaluationMetric {
        public bool allowHousesOutsideBlocks = true;
        public bool favorHousesInsideBlocks = true;
        public float placeTilePenalty = 1f;
        
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {
            
            evaluation = new PlacementEvaluation();
            evaluation.score = 1f;
            
            // Owners that are not settlements keep a score of 1.
            if (!(owner is SettlementBase settlement))
                return;
            
            if (settlement.urbanPlanner.IsResidentialBlockTile(placement.tile))
                return;

            evaluation.score = 0.5f;
            
            List<int> path =
                settlement.urbanPlanner.TryGetBlockPath(prefab, placement.tile, placement.rotation, null);
            int pathCount = path.Count;

            if (pathCount == 0) {
                // No block path exists: the placement is discarded unless houses outside blocks
                // are allowed. If it is allowed and inside placement is favored, the score drops
                // to negative infinity, below any finite score.
                evaluation.discard = !allowHousesOutsideBlocks;
                
                if (!evaluation.discard && favorHousesInsideBlocks)
                    evaluation.score = float.NegativeInfinity;
            } else if (!Mathf.Approximately(placeTilePenalty, 0)) {
                ConnectivityNetworkLayer network = ConnectivityNetworks.Road.realityLayer;
                // Example: penalty 1 with 3 path tiles not on the road network gives 0.5 - 3 =
                // -2.5.
                for (int i = 0; i < pathCount; i++)
                    if (!network.At(path[i]))
                        evaluation.score -= placeTilePenalty;
            }
            
            // The path list comes from the pool and goes back after scoring.
            ListPool<int>.Return(path);
        }
    }
}
