/*
 * Resolves the three asset names of a default transport payment handler to game data assets: a
 * Formula, a MoneyBillCategory and an AnalysisItemDefinition. It assigns each of them to the
 * DefaultTransportRequestPaymentHandlerBehaviour.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(DefaultTransportRequestPaymentHandlerBehaviour))]
	public class CCCDefaultPaymentHandlerModel : ContentCreationComponentModel<DefaultTransportRequestPaymentHandlerBehaviour>
	{
		public string formula;
		public string billCategory;
		public string analysisItem;


		protected override void _LoadData(DefaultTransportRequestPaymentHandlerBehaviour component)
		{
			component.formula = ContentCreationUtil.ResolveGameDataAsset<Formula>(formula);
			component.billCategory = ContentCreationUtil.ResolveGameDataAsset<MoneyBillCategory>(billCategory);
			component.analysisItem = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(analysisItem);
		}
	}
}
