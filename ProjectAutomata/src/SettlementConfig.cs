/*
 * Scriptable asset that groups one set of settlement settings: needs, growth, urban area, shops,
 * roads, loans and advancement. It also holds the settlement prefab and the types it applies to.
 * The FormerlySerializedAs attributes keep assets saved under the older field names loading into
 * the renamed fields.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Settlement Config", menuName = "Rise of Industry/Settlements/Settlement Config")]
    [SavegameGameDataObject(gameDataType = "settlementConfigs")]
    public class SettlementConfig : ScriptableObject
    {
        [FormerlySerializedAs("_settlementPrefab")]
        [GameDataObjectProperty(typeof(Settlement))] 
        public Settlement settlementPrefab;
        
        [FormerlySerializedAs("associatedTypes")]
        [GameDataObjectProperty(typeof(SettlementType))]
        public SettlementType[] appliesTo;
        
        [FormerlySerializedAs("_needs")]
        public SettlementNeed[] needs;
        [FormerlySerializedAs("_growth")] 
        public SettlementGrowthConfig growth;
        [FormerlySerializedAs("_urbanArea")] 
        public SettlementUrbanAreaConfig urbanArea;
        [FormerlySerializedAs("_shops")] 
        public SettlementShopsConfig shops;
        [FormerlySerializedAs("_roads")] 
        public SettlementRoadPlacementConfig roads;
        [FormerlySerializedAs("_loans")]
        public SettlementLoanConfig loans;

        public SettlementAdvancementConfig advancement;

        /// <summary>
        /// True only when the given type appears in appliesTo.
        /// </summary>
        public bool CanSpawnType(SettlementType type)
        {
            return appliesTo.ArrayContains(type);
        }
    }
    
}
