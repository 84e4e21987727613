/*
 * Scores an AI placement by the share of its path tiles that avoid resource nodes which can't be
 * built over. Each blocked tile subtracts demolishedResourcePenalty from the tile count before
 * dividing by that count.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cant Place Path On Top Of Resource")]
    public class CantPlacePathOnTopOfResourceMetric : AvoidDemolishingResourceMetric
    {
        /// <summary>
        /// Penalty per blocked tile; above 1 the clamp keeps the score at 0 or more, so penalty 2
        /// with 6 of 10 tiles blocked gives -0.2, clamped to 0.
        /// </summary>
        public float demolishedResourcePenalty = 1f;
        
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, 
            System.Collections.Generic.List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation.score = 1f;
            // Blocked tiles only lower the score and never discard the placement.
            evaluation.discard = false;
            
            var count = 0;

            var totalPenalty = 0f;

            var resourceNodes = ManagerBehaviour<World>.instance.resourceNodes;

            foreach (var path in placement.paths)
            {
                // Tiles are counted per path, so a tile in two paths is counted and penalized
                // twice.
                count += path.tiles.Count;

                foreach (var tile in path.tiles)
                {
                    var resource = resourceNodes.resourceNodes[tile];

                    // A null entry means that tile holds no resource.
                    if (resource == null)
                    {
                        continue;
                    }

                    if (CanBuildOnTopOfResource(resource))
                    {
                        continue;
                    }

                    totalPenalty += demolishedResourcePenalty;
                }
            }

            // A placement with no path tiles would give 0/0, so it scores 0. With 10 tiles
            // and 2 blocked at penalty 1 the score is 0.8.
            evaluation.score = count == 0 ? 0f : Mathf.Clamp01((count - totalPenalty) / count);
        }
    }
}
