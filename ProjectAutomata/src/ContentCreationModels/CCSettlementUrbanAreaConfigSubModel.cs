/*
 * Holds the sizing values for a settlement's urban area: a radius plus width and height bounds for
 * blocks. Get builds a new SettlementUrbanAreaConfig from these five fields on every call.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(SettlementUrbanAreaConfig))]
	public class CCSettlementUrbanAreaConfigSubModel {

		public int urbanAreaRadius;
		/// <summary>
		/// The block bounds start at 2 to 3 unless the loaded data sets them.
		/// </summary>
		public int minBlockWidth = 2;
		public int maxBlockWidth = 3;
		public int minBlockHeight = 2;
		public int maxBlockHeight = 3;

		public SettlementUrbanAreaConfig Get() {
			return new SettlementUrbanAreaConfig() {
				urbanAreaRadius = this.urbanAreaRadius,
				maxBlockHeight = this.maxBlockHeight,
				maxBlockWidth = this.maxBlockWidth,
				minBlockHeight = this.minBlockHeight,
				minBlockWidth = this.minBlockWidth
			};
		}
	}
}
