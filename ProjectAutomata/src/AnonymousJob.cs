namespace ProjectAutomata
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The delegate cannot be written to a savegame, so a reloaded job could not rebuild its tasks.
	/// </summary>
	[Obsolete("This is unsupported when using savegames!")]
	public class AnonymousJob: Job
	{
		private Action<List<Task>> buildTasksLambda;

		public AnonymousJob (Action<List<Task>> buildTasksLambda)
		{
			this.buildTasksLambda = buildTasksLambda;
		}

		protected override void BuildTasks ()
		{
			this.buildTasksLambda.Invoke (tasks);
		}

		/// <summary>
		/// Instances are never pooled; each is built around its own delegate.
		/// </summary>
		public override void ReturnToPool()
		{
			// Nothing to return here because the object is probably closed over
		}
	}
}
