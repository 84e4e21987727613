/*
 * Copies an analysis item's processing type, item type and UI label onto its definition; both
 * enums are read by name through StringEnumConverter, not by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(AnalysisItemDefinition))]
    public class CCAnalysisItemDefinitionModel : CCSingleSOModel<AnalysisItemDefinition>
    {
        [JsonConverter(typeof(StringEnumConverter))] 
        public AnalysisItemOverallProcessingType processingType;
        public string uiLabel;
        [JsonConverter(typeof(StringEnumConverter))] 
        public AnalysisItemType type;

        public override void LoadData()
        {
            obj.processingType = processingType;
            obj.type = type;
            obj.uiLabel = uiLabel;
        }
    }
}
