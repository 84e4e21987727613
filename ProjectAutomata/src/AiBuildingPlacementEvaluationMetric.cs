/*
 * Defines the metric asset that scores one candidate building placement and can mark it for
 * discarding.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AiBuildingPlacementEvaluationMetric : ScriptableObject
    {
        public abstract void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);
    }
}
