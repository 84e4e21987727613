/*
 * Contract for scoring a candidate building placement. The placement itself and its paths are each
 * scored into their own out PlacementEvaluation, and CombineEvaluations then merges the two into
 * one result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public interface IPlacementEvaluator
    {
        void EvaluatePlacement(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);
        void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);
        void CombineEvaluations(Building prefab, PlacementEvaluation placement, PlacementEvaluation paths, out PlacementEvaluation combined);
    }
}
