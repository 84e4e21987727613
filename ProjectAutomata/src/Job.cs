/*
 * Base for a vehicle's work. Initialize binds the vehicle, lets the subclass fill the task list
 * and initialises each task. Update then runs the front task each tick and dequeues the next one
 * when it finishes; it returns false once the list is empty. Only the vehicle and the dequeued
 * count are saved, so after a load the tasks are rebuilt and the finished ones skipped. Reset
 * clears this state for pooled reuse.
 */
namespace ProjectAutomata {
	using System;
	using System.Text;
	using System.Collections.Generic;
	using UnityEngine;

	[SavegameSpecialSerialized]
	public abstract class Job {

		// Most Jobs are rather small, so we preallocate just how much we need so that
		// no resizing is involved.
		const int TASK_QUEUE_CAPACITY = 16;

		[SavegameSerialized]
		protected Vehicle vehicle;

		[SavegameSerialized]
		protected int _dequeuedTaskCount;

		protected Task _currentTask;
		public VehicleTooltipData tooltipData = new VehicleTooltipData();

		public event Action<Job, Task> taskCompleted;

		public List<Task> tasks = new List<Task>(TASK_QUEUE_CAPACITY);

		public virtual void Initialize(Vehicle vehicle)
		{
			this.vehicle = vehicle;

			BuildTasks();
			
			foreach (var task in this.tasks)
			{
				task.Initialize(vehicle, this);
			}
		}

		protected abstract void BuildTasks();

		// Return true while there are tasks
		public virtual bool Update()
		{
			// Fetch the next task if current is null
			if (_currentTask == null && !FetchNextTask())
			{
				return false;
			}

			try
			{
				// A finished task raises taskCompleted and is cleared. The next task is fetched on
				// the following Update, so one tick passes between tasks.
				if(!_currentTask.Update())
				{
					taskCompleted?.Invoke(this, _currentTask);
					_currentTask = null;
					return true;
				}
			}
			catch (Exception exception)
			{
				// A task that throws is dropped without raising taskCompleted, and the next task
				// becomes current. If none is left, Update returns false.
				Debug.LogError(string.Format("{0} threw exception! Getting next task!", _currentTask.GetType()));
				Debug.LogException(exception);
				return FetchNextTask();
			}

			return true;
		}

		public virtual void CancelJob()
		{
			ReturnToPool();
		}

		private bool FetchNextTask()
		{
			if (tasks.Count == 0) {
				_currentTask = null;
				return false;
			}
			// RemoveAt(0) makes the list a first-in, first-out queue.
			_currentTask = tasks [0];
			tasks.RemoveAt (0);
			_dequeuedTaskCount++;
			return true;
		}

		public virtual void AfterSavegameLoad()
		{
			// This relies on BuildTasks rebuilding the same list in the same order. Example: with
			// three tasks and _dequeuedTaskCount = 2, tasks[1] becomes current and the first two
			// are removed, leaving only the third queued.
			Initialize(vehicle);
			if (_dequeuedTaskCount > 0)
			{
				_currentTask = tasks[_dequeuedTaskCount - 1];
				tasks.RemoveRange(0, _dequeuedTaskCount);
			}
			_currentTask?.LoadedFromSavegame();
		}

		public string GenerateJobDebug()
		{
			var sb = new StringBuilder();
			
			sb.AppendLine(string.Format("{0} - {1}", GetType(), _currentTask?.GetType().Name ?? "NULL"));

			for (int i = 0; i < tasks.Count; i++)
			{
				var task = tasks[i];
				sb.AppendLine(string.Format("{0}: {1}", i, task.GetType()));
			}
			
			return sb.ToString();
		}

		public abstract void ReturnToPool();

		public virtual void Reset()
		{
			tasks.Clear();
			vehicle = null;
			_dequeuedTaskCount = 0;
			_currentTask = null;
			// Dropping the listeners keeps a pooled job from notifying the previous user's
			// handlers.
			taskCompleted = null;
		}

		public virtual bool IsGoingHome()
		{
			return false;
		}

		public virtual bool DestinationExists()
		{
			return true;
		}
	}
}
