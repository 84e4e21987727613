/*
 * Ties a model to BoatMover, but its load step sets nothing, so the component keeps the values it
 * already has.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(BoatMover))]
	public class CCCBoatMoverModel : ContentCreationComponentModel<BoatMover>
	{
		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(BoatMover component)
		{
		}

		#endregion
	}
}
