/*
 * Pairs ModuleSharedProductStorage with a model that has no fields; its _LoadData leaves the
 * component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(ModuleSharedProductStorage))]
	public class CCCModuleSharedProductStorageModule : ContentCreationComponentModel<ModuleSharedProductStorage>
	{
		protected override void _LoadData(ModuleSharedProductStorage component) {
		}
	}
}
