/*
 * Adds a building panel module to the shared click-to-open model. base._LoadData sets the UI and
 * onlyOneAtATime, then the module name is resolved to a BuildingPanelModule.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(OpenBuildingPanelOnClick))]
	public class CCCOpenBuildingPanelOnClickModel : CCCOpenContextBasedUIOnClickModelBase<OpenBuildingPanelOnClick>
	{
		/* fields */
		public string module;
		
		
		
		/* load data */
		protected override void _LoadData(OpenBuildingPanelOnClick component) {
			base._LoadData(component);

			component.module = ContentCreationUtil.ResolveGameDataAsset<BuildingPanelModule>(module);
		}
	}
}
