/*
 * Runs a loop body over indices or collection items on worker threads and blocks the caller until
 * they finish. Two overloads queue one thread-pool item per iteration or element. They count
 * completions with an interlocked counter that sets a reset event on reaching the total. The
 * batched overloads split 0..iterations into chunks and hand them to the framework's
 * Parallel.ForEach.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;
using SThread = System.Threading.Thread;
using SCPriority = System.Threading.ThreadPriority;

namespace ProjectAutomata
{
	// A lightweight version of https://docs.microsoft.com/en-us/dotnet/api/system.threading.tasks.parallel?view=net-5.0
	public static class Parallel
	{
		/// <summary>
		/// Exceptions are logged per iteration and still count as completed, so the wait ends once
		/// every queued item has run.
		/// </summary>
		public static void For(int iterations, Action<int> function)
		{
			if (iterations <= 0)
				return;
			int iterationsCompleted = 0;

			var resetEvent = new System.Threading.ManualResetEventSlim(false);
			
			for (int i = 0; i < iterations; i++)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(a =>
				{
					int iteration = (int) a;
					try
					{
						function(iteration);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}

					// Only the item that brings the counter to the total sets the event. With 4
					// iterations that is the fourth finisher, whichever index it ran.
					if (System.Threading.Interlocked.Increment(ref iterationsCompleted) == iterations)
					{
						resetEvent.Set();
					}
				}, i);
			}

			resetEvent.Wait();
		}

		/// <summary>
		/// Partitioner.Create(0, 10, 4) gives ranges [0,4), [4,8) and [8,10), and each range runs
		/// in order on one worker.
		/// </summary>
		public static void For(int iterations, int batchSize, Action<int> function)
		{
			var partitioner = Partitioner.Create(0, iterations, batchSize);

			System.Threading.Tasks.Parallel.ForEach(partitioner, (range) =>
			{
				for (int i = range.Item1; i < range.Item2; i++)
					function(i);
			});
		}

		/// <summary>
		/// Here the body receives each range's start and exclusive end and loops itself.
		/// </summary>
		public static void For(int iterations, int batchSize, Action<int, int> function)
		{
			var partitioner = Partitioner.Create(0, iterations, batchSize);

			System.Threading.Tasks.Parallel.ForEach(partitioner, (range) =>
			{
				function(range.Item1, range.Item2);
			});
		}

		public static void ForEach<T>(IEnumerable<T> collection, Action<T> function)
		{
			// The collection is counted first, so the completion target is known before any work
			// is queued; an empty collection returns without waiting.
			int iterations = collection.Count();
			if (iterations == 0)
				return;
			int iterationsCompleted = 0;

			var resetEvent = new System.Threading.ManualResetEventSlim(false);

			foreach(var ele in collection)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(a =>
				{
					T obj = (T)a;
					try
					{
						function(obj);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}

					if (System.Threading.Interlocked.Increment(ref iterationsCompleted) == iterations)
					{
						resetEvent.Set();
					}
				}, ele);
			}

			resetEvent.Wait();
		}
	}
}
