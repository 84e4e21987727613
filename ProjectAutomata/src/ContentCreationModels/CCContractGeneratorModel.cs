/*
 * Copies contract generator settings onto the object. Fields start from defaults such as a
 * duration range of 90 to 180, a price change range of 1.5 to 3 and a penalty of 0.5.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ContractGenerator))]
	public class CCContractGeneratorModel : CCSingleSOModel<ContractGenerator>
	{
		public RangedInt durationRange = new RangedInt(90, 180);
		public RangedFloat priceChangeRange = new RangedFloat(1.5f, 3f);
		public float penaltyPercentage = 0.5f;
		public RangedFloat contractDifficulty = new RangedFloat(1f, 1f);
		public float productCacheUpdateTime = 10f;
		public string[] ignoreCategoryFilter;
		public string[] ignoreProductFilter;
		public string nameTemplate;

		public override void LoadData()
		{
			obj.durationRange = this.durationRange;
			obj.priceChangeRange = this.priceChangeRange;
			obj.penaltyPercentage = this.penaltyPercentage;
			obj.contractDifficulty = this.contractDifficulty;
			obj.productCacheUpdateTime = this.productCacheUpdateTime;
			obj.nameTemplate = this.nameTemplate;
		}
	}
}
