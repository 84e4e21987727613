/*
 * Scores AI placements by handing each of three steps to the evaluator assigned on the building
 * prefab: the placement itself, its paths, and the combination of both. PlacementFinder calls
 * these steps in that order, with path finding between the first two. A prefab without an
 * evaluator gets a fresh evaluation with score 1 at every step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Evaluator")]
    public class PlacementEvaluator : ScriptableObject, IPlacementEvaluator {
        public virtual void EvaluatePlacement(Placement placement, IActor owner, Building prefab,
            PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation) {
            
            evaluation = new PlacementEvaluation();

            // A score of 1 is at or above the finder's default threshold of 0.9, so such
            // placements are queued at once rather than held back.
            if (prefab.placementEvaluator == null) {
                evaluation.score = 1f;
                return;
            }
            
            prefab.placementEvaluator.EvaluatePlacement(placement, owner, prefab, context, affectedTiles, out evaluation);
        }

        public virtual void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context,
            List<int> affectedTiles, out PlacementEvaluation evaluation) {
            
            evaluation = new PlacementEvaluation();

            // Same fallback as for the placement step, so a prefab without an evaluator never
            // rejects a placement over its paths.
            if (prefab.placementEvaluator == null) {
                evaluation.score = 1f;
                return;
            }

            prefab.placementEvaluator.EvaluatePaths(placement, owner, prefab, context, affectedTiles, out evaluation);
        }

        public void CombineEvaluations(Building prefab, PlacementEvaluation placement, PlacementEvaluation paths,
            out PlacementEvaluation combined) {
            
            combined = new PlacementEvaluation();

            // Without a prefab evaluator, both partial results are ignored and the combined score
            // is simply 1.
            if (prefab.placementEvaluator == null) {
                combined.score = 1f;
                return;
            }

            prefab.placementEvaluator.CombineEvaluations(prefab, placement, paths, out combined);
        }
    }
}
