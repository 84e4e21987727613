/*
 * Fills a ProductSoldEndGameCondition by resolving its product name to a ProductDefinition and
 * copying the amount and description.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductSoldEndGameCondition))]
    public class CCProductRealizedEndGameConditionModel : CCSingleSOModel<ProductSoldEndGameCondition>
    {
        public string product;
        /// <summary>
        /// Defaults to 1 when the JSON leaves amount out.
        /// </summary>
        public int    amount      = 1;
        public string description;

        public override void LoadData()
        {
            this.obj.product     = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(this.product);
            this.obj.amount      = amount;
            this.obj.description = description;
        }
    }
}
