/*
 * Scores a candidate building placement in two halves: the building's own position and the paths
 * that connect it. Each half is the mean of a list of metric assets. EvaluatePlacement and
 * EvaluatePaths each yield one PlacementEvaluation. CombineEvaluations then adds the weighted
 * scores and discards if either half was discarded. A half whose weight is about zero returns
 * score 0 without running any metric, and the paths half can fold in a built-in metric that
 * charges a fixed penalty per path tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiBuildingPlacementEvaluator : BuildingBehaviour, IPlacementEvaluator
    {
        [Serializable]
        public enum DefaultPathsMetricType
        {
            /// <summary>
            /// PLACED_TILES charges only path tiles not yet on the network; PATH_LENGTH charges
            /// every path tile.
            /// </summary>
            PLACED_TILES,
            PATH_LENGTH,
        }
        
        /// <summary>
        /// Scales the placement half in CombineEvaluations, and a value near zero skips the
        /// placement metrics. The two weights are not normalised against each other.
        /// </summary>
        [Range(0, 1)] public float placementWeight = 0.5f;
        [Range(0, 1)] public float pathsWeight = 0.5f;

        [GameDataObjectProperty(typeof(AiBuildingPlacementEvaluationMetric))] public List<AiBuildingPlacementEvaluationMetric> placementMetrics;
        
        public bool enableDefaultPathsMetric = true;
        public DefaultPathsMetricType defaultPathsMetricType;
        
        [GameDataObjectProperty(typeof(ConnectivityNetwork))] public ConnectivityNetwork network;
        /// <summary>
        /// With the default 0.01, a placement whose paths total 30 tiles scores 1 - 0.01 * 30 = 0.7
        /// under PATH_LENGTH.
        /// </summary>
        public float placeNetworkTilePenalty = 0.01f;

        [GameDataObjectProperty(typeof(AiBuildingPlacementEvaluationMetric))] public List<AiBuildingPlacementEvaluationMetric> pathsMetrics;

        public void EvaluatePlacement(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles,
            out PlacementEvaluation evaluation)
        {
            evaluation = default;
            
            if (Mathf.Approximately(placementWeight, 0))
            {
                evaluation.score = 0;
                return;
            }

            EvaluateWithMetrics(placementMetrics, placement, owner, prefab, context, affectedTiles, out evaluation);
        }

        public virtual void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles,
            out PlacementEvaluation evaluation)
        {
            evaluation = default;

            if (Mathf.Approximately(pathsWeight, 0))
            {
                evaluation.score = 0;
                return;
            }
            
            var defaultMetricScore = default(PlacementEvaluation);

            if (enableDefaultPathsMetric)
            {
                EvaluatePathsDefaultMetric(placement, out defaultMetricScore);

                if (defaultMetricScore.discard)
                {
                    evaluation.discard = true;
                    return;
                }
            }
            
            EvaluateWithMetrics(pathsMetrics, placement, owner, prefab, context, affectedTiles,
                out evaluation);

            if (enableDefaultPathsMetric)
            {
                var pathIterations = pathsMetrics.Count;
                // The default metric counts as one more metric in the mean: three path metrics
                // averaging 0.8 and a default score of 0.4 give (0.8 * 3 + 0.4) / 4 = 0.7. With no
                // path metrics the result is the default score alone.
                evaluation.score = (evaluation.score * pathIterations + defaultMetricScore.score) / (pathIterations + 1);
            }
        }

        public void CombineEvaluations(Building prefab, PlacementEvaluation placement, PlacementEvaluation paths, out PlacementEvaluation combined)
        {
            // With both weights at 0.5 this is the plain mean of the halves, e.g. 0.5 * 0.8 + 0.5
            // * 0.4 = 0.6.
            combined.score = placementWeight * placement.score + pathsWeight * paths.score;
            combined.discard = placement.discard || paths.discard;
        }

        private void EvaluatePathsDefaultMetric(Placement placement, out PlacementEvaluation evaluation)
        {
            evaluation = default;
            evaluation.score = 1f;
            
            var roadsLayer = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(network.networkName).realityLayer;
            var paths = placement.paths;
            var numPaths = paths.Count;

            if (defaultPathsMetricType == DefaultPathsMetricType.PATH_LENGTH)
            {
                var pathLength = 0;
                
                for (var i = 0; i < numPaths; i++)
                {
                    var path = paths[i];
                    pathLength += path.tiles.Count;
                }

                // There is no clamp, so long paths give a negative score: 150 tiles at 0.01 give
                // -0.5.
                evaluation.score = 1f - placeNetworkTilePenalty * pathLength;
            }
            else
            {
                for (var i = 0; i < numPaths; i++)
                {
                    var tiles = paths[i].tiles;
                    var count = tiles.Count;

                    for (var j = 0; j < count; j++)
                    {
                        var tile = tiles[j];

                        if (roadsLayer.At(tile))
                        {
                            continue;
                        }

                        evaluation.score -= placeNetworkTilePenalty;

                        // Stops at the first charge that brings the score to zero or below, so
                        // this branch bottoms out near zero.
                        if (Mathf.Approximately(evaluation.score, 0f) || evaluation.score < 0f)
                        {
                            return;
                        }
                    }
                }
            }
        }

        private void EvaluateWithMetrics(List<AiBuildingPlacementEvaluationMetric> metrics, Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            var numMetrics = metrics.Count;

            // An empty metric list yields a neutral score of 1 rather than dividing by zero.
            if (numMetrics == 0)
            {
                evaluation.score = 1f;
                return;
            }
            
            for (var i = 0; i < numMetrics; i++)
            {
                var metric = metrics[i];
                
                // One metric asset serves every caller and can hold scratch state, such as the
                // connection list in ConnectedToStateRoadMetric. Locking it keeps concurrent
                // searches from running the same instance at once.
                lock (metric)
                {
                    metric.Evaluate(placement, owner, prefab, context, affectedTiles, out var result);

                    evaluation.discard = result.discard;
                    
                    // The first discarding metric ends the loop, and the partial sum is returned
                    // undivided with discard set.
                    if (evaluation.discard)
                    {
                        break;
                    }

                    evaluation.score += result.score;
                }
            }

            if (evaluation.discard)
            {
                return;
            }
            
            // Mean over all metrics, e.g. scores 1 and 0.5 give 0.75; one metric returning
            // negative infinity makes the mean negative infinity.
            evaluation.score /= metrics.Count;
        }
    }
}
