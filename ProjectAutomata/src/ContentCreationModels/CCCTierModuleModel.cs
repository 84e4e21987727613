/*
 * Pairs TierModule with a model that has no fields; its _LoadData leaves the component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(TierModule))]
	public class CCCTierModuleModel : ContentCreationComponentModel<TierModule>
	{
		protected override void _LoadData(TierModule component) {
		}
	}
}
