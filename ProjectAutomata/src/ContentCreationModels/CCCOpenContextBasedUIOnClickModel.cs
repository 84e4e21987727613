/*
 * Registers OpenContextBasedUIOnClick using only the shared click-to-open settings.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(OpenContextBasedUIOnClick))]
	public class CCCOpenContextBasedUIOnClickModel : CCCOpenContextBasedUIOnClickModelBase<OpenContextBasedUIOnClick>
	{
	}
}
