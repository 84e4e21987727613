/*
 * Fills a SettlementType scriptable object. The tree chance and display name are copied as given.
 * The trading center name is resolved to a Building and assigned to townCenterPrefab. Each
 * decoration config is converted with its prefab names resolved to Building assets.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementType))]
    public class CCSettlementTypeModel : CCSingleSOModel<SettlementType>
    {
        public string tradingCenterPrefab;

        [CCMValidationFieldAlias("settlementTypeName")]
        public string displayName;
        public int priority;
        public SettlementDecorationConfig[] decorations;

        public float plantTreeChance;

        public override void LoadData()
        {
            obj.plantTreeChance = plantTreeChance;
            obj.settlementTypeName = displayName;
            obj.townCenterPrefab = ContentCreationUtil.ResolveGameDataAsset<Building>(tradingCenterPrefab);
            // When no decorations are given, the field is not touched and keeps whatever value the
            // newly created object holds.
            if (decorations != null)
			{
                obj.decorations = decorations.Select(v => v.Get()).ToArray();
            }
        }

        public class SettlementDecorationConfig
        {
            public string[] prefabs;
            public float density;

            public ProjectAutomata.SettlementDecorationConfig Get()
            {
                return new ProjectAutomata.SettlementDecorationConfig()
                {
                    density = density,
                    prefabs = ContentCreationUtil.ResolveGameDataAssets<Building>(prefabs).ToArray()
                };
            }
        }

    }
}
