using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// One kind of value a BuildingAnalysis logs: its label, how it is shown, and whether its
    /// overall value is a sum or an average.
    /// </summary>
    [CreateAssetMenu(fileName = "New Analysis Item", menuName = "Project Automata/Analysis Item Definition")]
    public class AnalysisItemDefinition : ScriptableObject
    {
        public string uiLabel;
        public AnalysisItemType type;
        public AnalysisItemOverallProcessingType processingType;
    }
}
