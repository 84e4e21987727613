/*
 * Discards a placement when the owning AI player's shared pathfinder rejects a path ringing the
 * building, corners included; the score stays 1.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Can Place Path Around")]
    public class CanPlacePathAroundMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, 
            System.Collections.Generic.List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;

            var pathTiles = ListPool<int>.Get();
            prefab.topology.GetPathAroundBuilding(placement.tile, placement.rotation, pathTiles, PathHelper.MakePathOptions.INCLUDE_CORNERS);
            
            // The owner must be an AiPlayer, since the cast throws for any other actor.
            var valid = ((AiPlayer)owner).sharedPathfinder.ValidatePathPlacement(pathTiles);
            evaluation.discard = !valid;

            ListPool<int>.Return(pathTiles);
        }
    }
}
