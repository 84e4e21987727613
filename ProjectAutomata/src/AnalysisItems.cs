/*
 * Serializable group of analysis item definitions, each chosen from AnalysisItemDefinition game
 * data, held by AnalysisCollectionUIView as analysisItems.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class AnalysisItems
    {
        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition upkeep;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition dispatchCost;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition produced;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition efficiency;
    }
}
