using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class WGOperation : ScriptableObject
	{
		public const int WORLD_PARALLEL_BATCH_SIZE = 1024;
		public const int WORLD_PARALLEL_BATCH_SIZE_2 = 2048;

		protected World world { get; private set; }

		/// <summary>
		/// This queue takes no lock, so actions are enqueued and run from one thread.
		/// </summary>
		Queue< Action > _mainThreadActions = new Queue<Action>();



		public virtual void Initialize( World world )
		{
			this.world = world;
		}



		public void EnqueueMainThreadAction( Action action )
		{
			_mainThreadActions.Enqueue( action );
		}



		/// <summary>
		/// Runs every queued action, including those added while it is running.
		/// </summary>
		public void ExecuteNextMainThreadActions()
		{
			while ( _mainThreadActions.Count > 0 )
			{
				_mainThreadActions.Dequeue().Invoke();
			}
		}



		public virtual bool CanBeExecuted()
		{
			return true;
		}



		/// <summary>
		/// Called when the operation is executed, on any thread.
		/// </summary>
		public abstract WGResult Execute( WGBlackboard blackboard );



		/// <summary>
		/// Called before the operation is executed, on main thread.
		/// </summary>
		public virtual void OnExecuting( WGBlackboard blackboard ) { }

		/// <summary>
		/// Called after the operation is executed, on main thread.
		/// </summary>
		public virtual void OnExecuted( WGBlackboard blackboard ) { }
	}
}
