/*
 * Pairs TownCenter with a model that has no fields; its _LoadData leaves the component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(TownCenter))]
	public class CCCTownCenterModel : ContentCreationComponentModel<TownCenter>
	{
		protected override void _LoadData(TownCenter component)
		{
		}
	}
}
