/*
 * Generic base for click-to-open UI models. It resolves contextBasedUI, which is "BuildingPanel"
 * unless content changes it, to a ContextBasedUI asset and copies onlyOneAtATime, which defaults
 * to true. alreadyExistingUI is excluded from missing-field validation.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[CCMValidationSupressMissingFields("alreadyExistingUI")]
	public class CCCOpenContextBasedUIOnClickModelBase<T> : ContentCreationComponentModel<T> where T : OpenContextBasedUIOnClick
	{
		/* fields */
		[CCMValidationFieldAlias("ui")]
		public string contextBasedUI = "BuildingPanel";
		
		public bool onlyOneAtATime = true;
		
		
		
		/* load data */
		protected override void _LoadData(T component) {

			component.ui = ContentCreationUtil.ResolveGameDataAsset<ContextBasedUI>(contextBasedUI);
			component.onlyOneAtATime = this.onlyOneAtATime;
		}
	}
}
