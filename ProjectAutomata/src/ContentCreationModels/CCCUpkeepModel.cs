/*
 * Configures an Upkeep component. The monthly upkeep formula and the two analysis item definitions
 * are resolved by name. The work-state and user-enabled flags, both true by default, and the
 * minimum upkeep are copied as they are.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(Upkeep))]
	public class CCCUpkeepModel : ContentCreationComponentModel<Upkeep>
	{
		public bool requireCanWorkState = true;
		public bool onlyIfUserEnabled = true;
		public string monthlyUpkeep;
		public string upkeepAnalysisItemDef;
		public string uptimeAnalysisItemDef;
		public float minUpkeep;


		protected override void _LoadData(Upkeep component)
		{
			// monthlyUpkeep names a Formula asset rather than holding a fixed amount.
			component.monthlyUpkeep = ContentCreationUtil.ResolveGameDataAsset<ProjectAutomata.Formula>(monthlyUpkeep);
			component.requireCanWorkState = this.requireCanWorkState;
			component.onlyIfUserEnabled = this.onlyIfUserEnabled;
			component.upkeepAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(upkeepAnalysisItemDef);
			component.uptimeAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(uptimeAnalysisItemDef);
			component.minUpkeep = minUpkeep;
		}
	}
}
