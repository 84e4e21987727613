/*
 * Builds a SettlementConfig from its content form. The prefab, need and type names are looked up
 * as game data assets, and the five sub-models each build their own section of the config through
 * Get.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementConfig))]
	public class CCSettlementConfigModel : CCSingleSOModel<SettlementConfig>
	{
		#region Fields

		public string settlementPrefab;

		public string[] associatedTypes;

		public string[] needs;

		public CCSettlementGrowthConfigSubModel growth;

		public CCSettlementUrbanAreaConfigSubModel urbanArea;

		public CCSettlementShopsConfigSubModel shops;

		public CCSettlementRoadPlacementConfigSubModel roads;

		public CCSettlementLoanConfigSubModel loans;
		#endregion
		/// <summary>
		/// Resolves the prefab, needs and types first, then builds each sub-config; every sub-model
		/// must be present.
		/// </summary>
		public override void LoadData()
		{
			obj.settlementPrefab = ContentCreationUtil.ResolveGameDataAsset<Settlement>(settlementPrefab);
			// ToArray turns the resolved assets into a fixed array, so the config does not keep a
			// deferred query.
			obj.needs = ContentCreationUtil.ResolveGameDataAssets<SettlementNeed>(needs).ToArray();
			// associatedTypes fills appliesTo on the config.
			obj.appliesTo = ContentCreationUtil.ResolveGameDataAssets<SettlementType>(associatedTypes).ToArray();

			// A null sub-model throws here, which leaves this and the later sections unset on obj.
			obj.growth = growth.Get();
			obj.urbanArea = urbanArea.Get();
			obj.shops = shops.Get();
			obj.roads = roads.Get();
			obj.loans = loans.Get();
		}
	}
}
