/*
 * At start, writes the stored origin and destination into the owning job's tooltip data, then ends
 * in that same update.
 */
namespace ProjectAutomata
{
	using UnityEngine;

	public class ChangeTooltipDataTask: Task
	{

		public GameObject origin;
		public GameObject destination;

		public ChangeTooltipDataTask(GameObject origin, GameObject destination)
		{
			this.destination = destination;
			this.origin = origin;
		}

		protected override void StartTask()
		{
			job.tooltipData.origin = origin;
			job.tooltipData.destination = destination;
		}



	}
}
