/*
 * Holds the buildings and flag given to SetupMoverInfo, which must run before the task starts, and
 * passes them to the vehicle's aircraft mover.
 */
namespace ProjectAutomata
{
	public class AircraftMovePathTask : MovePathTask
	{
		private Building _origin;
		private Building _target;
		private bool _suppressTakeoffPrepare;

		public void SetupMoverInfo(Building origin, Building target, bool suppressTakeoffPrepare)
		{
			_origin = origin;
			_target = target;
			_suppressTakeoffPrepare = suppressTakeoffPrepare;
		}

		protected override void StartTask()
		{
			((AircraftMover)vehicle.mover).SetPathInformation(_origin, _target, _suppressTakeoffPrepare);
			// Runs after SetPathInformation, so the base move starts with that data already set.
			base.StartTask();
		}
	}
}
