/*
 * Scores a placement by how many harvestable resource nodes of the recipe's product lie within a
 * search radius around it, counting at most resourceCount. It discards the placement when the
 * count falls below discardThreshold times resourceCount, rounded up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Resources Within Range")]
    public class ResourcesWithinRangeMetric : AiBuildingPlacementEvaluationMetric {
        private List<ResourceNode> _nodes = new List<ResourceNode>();
        private Func<ResourceNode, bool> _validateResourceDelegate;
        public int resourceCount = 3;
        [Range(0, 1)] public float discardThreshold = 1f;

        private Recipe _recipe;

        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {

            evaluation = new PlacementEvaluation();

            Tile.GetCoordinates(placement.tile, out int x, out int y);
            // An already placed hub is preferred over the hub prefab.
            Building hubPrefab = context.hub != null ? context.hub : context.hubPrefab;
            // Uses the harvester radius when a hub exists, and the module owner radius otherwise.
            float searchRadius = GetSearchRadius(prefab, hubPrefab);
            
            if (_validateResourceDelegate == null)
                _validateResourceDelegate = IsHarvestedResource;

            // Set before the search because the cached delegate reads _recipe for every node.
            _recipe = GetRecipe(prefab, hubPrefab);
            
            _nodes.Clear();
            // The search stops once resourceCount nodes are found, so the score never exceeds 1.
            ResourceNode.All.SearchObjects(x, y, searchRadius, _nodes, _validateResourceDelegate, resourceCount);
            
            // Example: 2 of 3 nodes gives about 0.67. With discardThreshold 1 the minimum is 3, so
            // the placement is discarded. With 0.5 the minimum is ceil(1.5) = 2, so it is kept.
            evaluation.score = (float) _nodes.Count / (float) resourceCount;
            evaluation.discard = _nodes.Count < Mathf.CeilToInt(resourceCount * discardThreshold);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetSearchRadius(Building prefab, Building hubPrefab) =>
            (object) hubPrefab != null ? prefab.harvester.radius : prefab.moduleOwner.radius;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Recipe GetRecipe(Building prefab, Building hubPrefab) => 
            ((object) hubPrefab != null ? hubPrefab.recipeUser : prefab.recipeUser).availableRecipes[0];
        
        private bool IsHarvestedResource(ResourceNode node) {
            // A node counts only if it matches the first result of the recipe, matches the
            // recipe's water-harvester setting, can be harvested, and is not reserved.
            if (_recipe.result.entries[0].definition != node.resourceProduct)
                return false;
                
            if (node.generation.canSpawnOnWater != _recipe.usedByWaterResourceHarvester)
                return false;
                
            if (!node.canBeHarvested)
                return false;
                
            if (node.reserved)
                return false;

            return true;
        }
    }
}
