/*
 * Registers a model for WorldFlattenModule whose load step is empty, so the component keeps its
 * existing values.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(WorldFlattenModule))]
	public class CCCWorldFlattenModuleModel : ContentCreationComponentModel<WorldFlattenModule>
	{
		#region implemented abstract members of ContentCreationComponentModel
		protected override void _LoadData(WorldFlattenModule component)
		{
		}
		#endregion
	}
}
