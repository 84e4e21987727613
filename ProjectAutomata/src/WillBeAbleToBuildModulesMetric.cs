/*
 * Discards a placement when the AI's building queue finds no spot for the prefab's module within
 * the range the prefab would cover at that tile. The module's connections are aimed at one of the
 * prefab's road connection tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Will Be Able To Build Modules")]
    public class WillBeAbleToBuildModulesMetric : AiBuildingPlacementEvaluationMetric {
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {
            
            evaluation.score = 1f;
            evaluation.discard = false;

            int anyConnectionTile = prefab.topology.GetAnyConnectionTile(placement.tile, placement.rotation,
                ConnectivityNetworks.Road.networkName);
            
            // connectionsTargetType stays TILE, so a negative connection tile makes the module
            // search skip path finding.
            PlacementContext modulePlacementContext = new PlacementContext {
                owner = owner,
                placementArea = new NotPlacedModuleOwnerPlacementArea(prefab, placement.tile),
                hubPrefab = prefab,
                hubTile = placement.tile,
                hubRotation = placement.rotation,
                connectionsTarget = anyConnectionTile
            };

            // The owner is cast to AiPlayer, so this metric expects an AI owner.
            AiPlayer player = (AiPlayer) owner;
            evaluation.discard = !player.buildingQueue.TryFindPlacement(prefab.moduleOwner.modulePrefab,
                modulePlacementContext, null, out _);
        }
    }
}
