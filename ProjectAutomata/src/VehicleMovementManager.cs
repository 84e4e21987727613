/*
 * Splits mover updates across thread-pool workers each frame. Update waits for the previous batch,
 * calls SyncUpdate on every vehicle's mover on the main thread and collects them, then gives each
 * worker a contiguous slice to run ParallelFixedUpdate on. An interlocked counter finds the last
 * worker to finish, which clears the list and sets the wait handle that WaitParallelUpdate and the
 * next Update block on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using ProjectAutomata;

namespace ProjectAutomata
{
	public class VehicleMovementManager : ManagerBehaviour<VehicleMovementManager>, ILateWorldReadyListener
	{
		public int desiredVehiclesPerThread = 25;
		public int maxThreadCount = 8;

		[HideInInspector]
		public float deltaTime;

		[Header("Debug")]
		[SerializeField]
		private int moverAmount;
		[SerializeField]
		private int movingMoverAmount;
		/// <summary>
		/// Starts signalled so the first Update and WaitParallelUpdate do not block.
		/// </summary>
		private ManualResetEvent _parallelUpdateWaitHandle = new ManualResetEvent(true);
		private List<IMover> _movers = new List<IMover>();
		private UpdateThreadState[] _threadStates;
		private WaitCallback _updateThreadCallback;
		private int _vehiclesPerThread;
		private int _runningThreadCount;
		private bool _wordReady;

		public void WaitParallelUpdate()
		{
			_parallelUpdateWaitHandle.WaitOne();
		}

		public void Update()
		{
			if (!_wordReady)
				return;

			// Waits at most one second; on timeout it only logs and carries on.
			if (!_parallelUpdateWaitHandle.WaitOne(1000))
				Debug.LogError("Parallel update timeout!");

			var vehicles = VehicleManager.instance.vehicles;

			moverAmount = vehicles.Count;

			if (moverAmount == 0)
				return;

			_parallelUpdateWaitHandle.Reset();

			foreach (var vehicle in vehicles)
			{
				var mover = vehicle.mover;
				mover.SyncUpdate();
				_movers.Add(mover);
			}

			deltaTime = Time.deltaTime;

			movingMoverAmount = 0;

			// Example: 60 movers at 25 per thread gives ceil(2.4) = 3 threads, then ceil(60 / 3) =
			// 20 movers each, capped at maxThreadCount threads.
			_runningThreadCount = Mathf.Min(Mathf.CeilToInt((float)_movers.Count / desiredVehiclesPerThread), maxThreadCount);
			_vehiclesPerThread = Mathf.CeilToInt((float)_movers.Count / _runningThreadCount);

			if (_threadStates == null || _threadStates.Length < maxThreadCount)
			{
				_threadStates = new UpdateThreadState[maxThreadCount];
				for (int i = 0; i < _threadStates.Length; ++i)
					_threadStates[i] = new UpdateThreadState();
			}

			for (int i = 0, c = _runningThreadCount; i < c; ++i)
			{
				var state = _threadStates[i];
				state.threadNumber = i;

				// A work item that cannot be queued counts as finished, so the handle is still set
				// when the count reaches zero.
				if (!ThreadPool.QueueUserWorkItem(_updateThreadCallback, state))
				{
					if (Interlocked.Decrement(ref _runningThreadCount) == 0)
						OnAllUpdatesFinished();
				}
			}
		}

		private void MoverUpdateWorker(object state)
		{
			int threadNumber = ((UpdateThreadState)state).threadNumber;
			try
			{
				for (int i = threadNumber * _vehiclesPerThread, c = Mathf.Min(i + _vehiclesPerThread, _movers.Count); i < c; ++i)
				{
					_movers[i].ParallelFixedUpdate();
				}
			}
			finally
			{
				// Decrementing in finally lets the batch finish even if a mover throws.
				if (Interlocked.Decrement(ref _runningThreadCount) == 0)
					OnAllUpdatesFinished();
			}
		}

		private void OnAllUpdatesFinished()
		{
			_movers.Clear();
			_parallelUpdateWaitHandle.Set();
		}

		private void Awake()
		{
			_updateThreadCallback = MoverUpdateWorker;
		}

		private void LateUpdate()
		{ }

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			_wordReady = true;
		}

		private class UpdateThreadState
		{
			public int threadNumber;
		}
	}
}
