/*
 * Discards a placement when any affected tile falls in a different region from the placement's own
 * tile. Otherwise the score stays 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Within Single Region")]
    public class WithinSingleRegionMetric : AiBuildingPlacementEvaluationMetric {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {
            
            evaluation.score = 1f;
            evaluation.discard = false;
            
            RegionManager regionManager = ManagerBehaviour<RegionManager>.instance;
            Region startRegion = regionManager.GetRegionByTile(placement.tile);
            
            // Stops at the first mismatch. An empty tile list keeps the placement.
            foreach (int affectedTile in affectedTiles) {
                if (regionManager.GetRegionByTile(affectedTile) != startRegion) {
                    evaluation.discard = true;
                    return;
                }
            }
        }
    }
}
