/*
 * Specialises the generic transport job for aircraft. It creates aircraft move tasks and, after
 * the base setup of each leg, gives the task the two buildings in the order shown, with takeoff
 * preparation not suppressed.
 */
namespace ProjectAutomata {
	public class AirTransportJob : TransportJob<AirTransportJob>
	{
		protected override MovePathTask CreateMoveTask()
		{
			return new AircraftMovePathTask();
		}

		protected override void SetupOriginToDestinationTask(MovePathTask task)
		{
			base.SetupOriginToDestinationTask(task);

			// The cast throws InvalidCastException unless the task is an AircraftMovePathTask, the
			// type CreateMoveTask returns.
			var aircraftMovePathTask = (AircraftMovePathTask)task;
			aircraftMovePathTask.SetupMoverInfo(_destination.building, _origin.building, false);
		}

		protected override void SetupDestinationToOriginTask(MovePathTask task)
		{
			base.SetupDestinationToOriginTask(task);

			var aircraftMovePathTask = (AircraftMovePathTask)task;
			aircraftMovePathTask.SetupMoverInfo(_origin.building, _destination.building, false);
		}
	}
}
