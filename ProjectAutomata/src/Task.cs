namespace ProjectAutomata
{
	using System;

	// A task is a basic "thing" a vehicle can do, like moving from A to B, or picking up one thump
	// Use the start / update / and end steps for nice animations or properly waiting until "stuff"
	// is done. You can also use update for delays.
	[Serializable]
	public abstract class Task
	{
		protected Vehicle vehicle;
        protected Job job;

        protected bool _isStarted;

		/// <summary>
		/// StartTask runs once per start and EndTask runs when UpdateTask returns false; EndTask
		/// resets _isStarted, so a task can be reused.
		/// </summary>
		public bool Update()
		{
			if(!_isStarted)
			{
				StartTask();
				_isStarted = true;
			}
			if(!UpdateTask())
			{
				EndTask();
				return false;
			}
			return true;
		}

		public void Initialize(Vehicle vehicle, Job job)
		{
			this.vehicle = vehicle;
            this.job = job;
            _isStarted = false;
		}
		
		protected virtual void StartTask()
		{
		}

		protected virtual bool UpdateTask()
		{
			return false;
		}

		protected virtual void EndTask()
		{
			_isStarted = false;
		}

		public virtual void LoadedFromSavegame()
		{
		}

	}
}
