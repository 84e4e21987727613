/*
 * Sets a train's wagon count when the task starts. The cast throws unless the vehicle is a
 * TrainVehicle.
 */
namespace ProjectAutomata
{
	public class TrainResizeTask : Task
	{
		private int wagonCount;

		public TrainResizeTask(int wagonCount)
		{
			this.wagonCount = wagonCount;
		}

		protected override void StartTask()
		{
			((TrainVehicle) vehicle).SetWagonCount(wagonCount);
		}
	}
}
