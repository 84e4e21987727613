using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TrainMover))]
	public class CCCTrainMoverModel : ContentCreationComponentModel<TrainMover>
	{
		#region implemented abstract members of ContentCreationComponentModel

		/// <summary>
		/// No train mover values come from content.
		/// </summary>
		protected override void _LoadData(TrainMover component)
		{
		}

		#endregion
	}
}
