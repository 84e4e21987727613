/*
 * Discards a placement if any tile it covers holds a resource node whose prefab is on the
 * protected list. The score is always 1, so the metric only filters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Cant Build On Top Of Resource")]
    public class CantBuildOnTopOfResourceMetric : AvoidDemolishingResourceMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, 
            System.Collections.Generic.List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation.score = 1f;
            evaluation.discard = false;
            
            var resourceNodes = ManagerBehaviour<World>.instance.resourceNodes;

            foreach (var tile in affectedTiles)
            {
                // The node table is indexed by tile, with null where no node lies.
                var resource = resourceNodes.resourceNodes[tile];

                if (resource == null)
                {
                    continue;
                }

                if (CanBuildOnTopOfResource(resource))
                {
                    continue;
                }

                // One protected node is enough to discard.
                evaluation.discard = true;
                return;
            }
        }
    }
}
