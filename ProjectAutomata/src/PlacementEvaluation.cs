using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Placement evaluation result: a float score and a discard flag.
    /// </summary>
    public struct PlacementEvaluation
    {
        public float score;
        public bool discard;
    }
}
