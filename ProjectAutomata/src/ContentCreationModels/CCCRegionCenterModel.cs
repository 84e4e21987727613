/*
 * Copies the building panel name onto a RegionCenter as a plain string, without resolving it to an
 * asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(RegionCenter))]
	public class CCCRegionCenterModel : ContentCreationComponentModel<RegionCenter>
	{
		/* fields */
		public string buildingPanelName;
		
		
		
		/* load data */
		protected override void _LoadData(RegionCenter component) {
			component.buildingPanelName = buildingPanelName;
		}
	}
}
