/*
 * Pairs CrossingsModule and RemoveResourceNodeOnPlacementModule with content models. Neither model
 * has fields, and each _LoadData is empty, so loading leaves both components unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(CrossingsModule))]
	public class CCCCrossingsModuleModel : ContentCreationComponentModel<CrossingsModule>
	{
		protected override void _LoadData(CrossingsModule component) {
		}
	}

	[ContentCreationComponentModel(componentType = typeof(RemoveResourceNodeOnPlacementModule))]
	public class CCCRemoveResourceNodeOnPlacementModuleModel : ContentCreationComponentModel<RemoveResourceNodeOnPlacementModule>
	{
		protected override void _LoadData(RemoveResourceNodeOnPlacementModule component)
		{
		}
	}
}
