/*
 * At start, queues the vehicle as going back home. The task then keeps running while vehicle.queue
 * evaluates to true.
 */
namespace ProjectAutomata
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class QueueTask : Task
	{
		private VehicleQueue _vehicleQueue;

		public QueueTask(VehicleQueue vehicleQueue)
		{
			Setup(vehicleQueue);
		}

		public QueueTask()
		{
		}

		public void Setup(VehicleQueue queue)
		{
			_vehicleQueue = queue;
		}

		protected override void StartTask()
		{
			// With no queue given, nothing is queued here, and the task ends once vehicle.queue is
			// unset.
			_vehicleQueue?.Queue(vehicle, VehicleQueueType.GOING_BACK_HOME);
		}

		protected override bool UpdateTask()
		{
			return vehicle.queue;
		}

		public override void LoadedFromSavegame()
		{
			// After a load, the start step is skipped only if the vehicle is still queued as going
			// home.
			_isStarted = vehicle.queue?.Contains(vehicle, VehicleQueueType.GOING_BACK_HOME) ?? false;
		}
	}
}
