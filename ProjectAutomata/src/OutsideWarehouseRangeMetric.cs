/*
 * Discards a placement when any tile it covers is within range of a warehouse in the industrial or
 * rural zone of the region holding its anchor tile. With no zone manager on the owner, or before
 * that region's zones are ready, it passes with score 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Outside Warehouse Range")]
    public class OutsideWarehouseRangeMetric : AiBuildingPlacementEvaluationMetric
    {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation.score = 1f;
            evaluation.discard = false;

            var manager = owner.Get<AiPlayerZoneManager>();

            if (manager == null)
            {
                return;
            }

            var rm = ManagerBehaviour<RegionManager>.instance;
            var region = rm.GetRegionByTile(placement.tile);

            if (!manager.TryGetZonesIfReady(region, out var regionZones))
            {
                return;
            }
            
            // The rural zone is checked only when the industrial zone passes.
            evaluation.discard = !(EvaluateZone(regionZones.industrialZone, affectedTiles) &&
                                   EvaluateZone(regionZones.ruralZone, affectedTiles));
        }

        /// <summary>
        /// Returns false at the first warehouse in range of any covered tile; a zone with no
        /// warehouses passes.
        /// </summary>
        private bool EvaluateZone(RegionZone zone, List<int> affectedTiles)
        {
            foreach (var warehouse in zone.warehouses)
            {
                foreach (var affectedTile in affectedTiles)
                {
                    if (warehouse.IsWithinRange(affectedTile))
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
    }
}
