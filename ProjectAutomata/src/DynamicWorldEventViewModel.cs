/*
 * Presents a dynamic world event as one with an objective and both a positive and a negative
 * outcome. The constructor builds all three child view models once from the event's data.
 */
namespace ProjectAutomata
{
	public class DynamicWorldEventViewModel : WorldEventViewModel
	{
		public override bool hasObjectives => true;

		public override bool hasResults => true;

		private WorldEventObjectiveViewModel _objective;
		public override WorldEventObjectiveViewModel objective => _objective;

		private WorldEventResultViewModel _positiveResult;
		public override WorldEventResultViewModel positiveResult => _positiveResult;
		
		private WorldEventResultViewModel _negativeResult;
		public override WorldEventResultViewModel negativeResult => _negativeResult;

		public DynamicWorldEventViewModel(DynamicWorldEvent dynamicWorldEvent, WorldEventManagerViewModel parent) : base(dynamicWorldEvent)
		{
			// The objective and both results are created here and never replaced, so the getters
			// always return the same instances.
			var data = dynamicWorldEvent.GetData<DynamicWorldEventData>();
			_positiveResult = new WorldEventResultViewModel(data.positiveEffect, parent);
			_negativeResult = new WorldEventResultViewModel(data.negativeEffect, parent);
			_objective = new WorldEventObjectiveViewModel(data.objective, dynamicWorldEvent);
		}

		public override void MoveCamera() {}
	}
}
