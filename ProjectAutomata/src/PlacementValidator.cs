/*
 * Checks AI placements and finds their network connections. ValidatePlacement runs the prefab's
 * own validator, then checks that each path already stored on the placement can still be placed.
 * It returns CANNOT_PLACE on either failure and VALID otherwise, so softer responses from the
 * prefab validator collapse to VALID. FindPathsForPlacement asks the shared pathfinder, set
 * through Initialize, for a path from each of the prefab's connection tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Validator")]
    public class PlacementValidator : ScriptableObject {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;
        
        /// <summary>
        /// Reused buffer, cleared on each call to FindPathsForPlacement.
        /// </summary>
        private List<int> _connections = new List<int>();
        private IAiSharedPathfinder _sharedPathfinder;
        
        public void Initialize(IAiSharedPathfinder sharedPathfinder) {
            _sharedPathfinder = sharedPathfinder;
        }

        public BuildingValidationResponse ValidatePlacement(Placement placement, Building prefab, PlacementContext context,
            List<int> affectedTiles, SettlementTier tier) {
    
            BuildingValidationResponse validationResponse = 
                ValidateRestrictions(placement, prefab, context, affectedTiles, tier);
            
            if (validationResponse == BuildingValidationResponse.CANNOT_PLACE)
                return BuildingValidationResponse.CANNOT_PLACE;
            
            if (!ValidatePaths(placement))
                return BuildingValidationResponse.CANNOT_PLACE;
            
            return BuildingValidationResponse.VALID;
        }

        public bool FindPathsForPlacement(Placement placement, Building prefab, PlacementContext context,
            List<int> affectedTiles) {
            
            // Connections to target are not required one way or another, so the search is skipped.
            if (context.connectionsTargetType == PlacementConnectionTargetType.TILE && context.connectionsTarget < 0)
                return true;

            _connections.Clear();
            // Only connection tiles of the configured network are collected, at the placement's
            // tile and rotation.
            prefab.topology.GetConnectionTiles(_connections, placement.tile, placement.rotation, network.networkName);

            int connectionCount = _connections.Count;
            for (int i = 0; i < connectionCount; i++) {
                int idx = _connections[i];
                Path path;
                
                switch (context.connectionsTargetType) {
                    case PlacementConnectionTargetType.TILE:
                        // The affected tiles and the paths already found for this placement are
                        // passed to the pathfinder.
                        path = _sharedPathfinder.FindPath(idx, context.connectionsTarget, context.owner, affectedTiles,
                            placement.paths);
                        break;
                    case PlacementConnectionTargetType.STATE_ROAD:
                        path = _sharedPathfinder.FindPathToStateRoad(idx, context.owner, affectedTiles, placement.paths);
                        break;
                    default:
                        // Any other target type throws.
                        throw new System.ArgumentOutOfRangeException(nameof(context));
                }

                // The first connection without a path fails the whole placement. Paths found
                // before that stay on the placement until it is disposed.
                if (path.wasFound)
                    placement.paths.Add(path);
                else return false;
            }
            
            return true;
        }

        private BuildingValidationResponse ValidateRestrictions(Placement placement, Building prefab,
            PlacementContext context, List<int> affectedTiles, SettlementTier tier) {
            
            return prefab.validator.ValidatePlacement(prefab, context.owner, context, placement.tile, placement.rotation,
                affectedTiles, tier);
        }

        /// <summary>
        /// Re-checks the tiles of stored paths against the current world state. A placement with no
        /// paths passes.
        /// </summary>
        private bool ValidatePaths(Placement placement) {
            for (var i = 0; i < placement.paths.Count; i++) {
                var path = placement.paths[i];
                if (!_sharedPathfinder.ValidatePathPlacement(path.tiles)) return false;
            }

            return true;
        }
    }
}
