/*
 * Discards a placement that lies closer than minDistanceToSettlements to the center of any region
 * the AI owns. It also discards one that lies closer than a per-tag minimum to any of the owner's
 * buildings carrying that tag. Otherwise the score stays 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Polluter Away From Affected Buildings")]
    public class PolluterAwayFromAffectedBuildingsMetric : AiBuildingPlacementEvaluationMetric {
        [System.Serializable]
        public class AffectedBuildingEntry {
            [GameDataObjectProperty(typeof(BuildingTag))]
            public BuildingTag tag;
            public int minDistance = 30;
        }

        public int minDistanceToSettlements = 50;
        public List<AffectedBuildingEntry> affectedBuildings;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {

            evaluation.score = 1f;
            // The owner is cast to AiPlayer, so this metric expects an AI owner.
            evaluation.discard = 
                IsTooCloseToAnyOwnedSettlement((AiPlayer) owner, placement.tile) || 
                IsTooCloseToAnyAffectedBuilding(owner, placement.tile);
        }

        private bool IsTooCloseToAnyOwnedSettlement(AiPlayer player, int tile) {
            // Squared distances avoid a square root. Example: 50 becomes 2500, so a tile at
            // squared distance 2400 from a region center is too close.
            int distanceSq = minDistanceToSettlements * minDistanceToSettlements;
            foreach(Region region in player.ownedRegions)
                if (Tile.DistanceSq(tile, region.center) < distanceSq) 
                    return true;

            return false;
        }

        private bool IsTooCloseToAnyAffectedBuilding(IActor owner, int tile) {
            // Each entry has its own minimum, and the first building found too close ends the
            // search.
            foreach(var entry in affectedBuildings) {
                int distancSq = entry.minDistance * entry.minDistance;
                foreach(Building building in owner.buildings.Filter(entry.tag))
                    if (Tile.DistanceSq(tile, building.tile) < distancSq) 
                        return true;
            }
            return false;
        }
    }
}
