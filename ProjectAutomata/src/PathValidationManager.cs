/*
 * Revalidates registered cached paths in batches on thread pool workers. LateUpdate waits for the
 * previous batch, copies the next window of paths into a shared list, cuts it into slices and
 * queues one worker per slice. Each worker writes isValid on its paths, and the last worker to
 * finish signals the wait handle. A start index moves through the registered list so that
 * successive batches cover different paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
	public class PathValidationManager : ManagerBehaviour<PathValidationManager>, ILateWorldReadyListener
	{
		private class ThreadState
		{
			public int startIndex;

			public int endIndex;

			public int threadId;
		}

		private WaitCallback _validationThreadCallback;

		private List<ThreadState> _threadStates;

		private int _runningThreadCount;

		private List<CachedPath> _cachedPaths = new List<CachedPath>();

		private HashSet<CachedPath> _lookup = new HashSet<CachedPath>();

		private int _validationStartIndex;

		private List<CachedPath> _cachedPathsForValidation = new List<CachedPath>();

		private ManualResetEvent _validationWaitHandle = new ManualResetEvent(initialState: true);

		public int maxValidationThreads = 4;

		public int maxPathsPerThread = 50;

		public float _validationInterval;

		public float _validationTime = 4.5f;

		private float _validationTimer;

		private bool _isWorldReady;

		public void RegisterPath(CachedPath path)
		{
			// The hash set rejects duplicates, while the list keeps insertion order for batching.
			if (_lookup.Contains(path))
			{
				Debug.LogError("Trying to add the same path twice");
				return;
			}
			_lookup.Add(path);
			_cachedPaths.Add(path);
		}

		public void DeregisterPath(CachedPath path)
		{
			if (!_lookup.Contains(path))
			{
				Debug.LogError("Trying to remove a path that was not registered");
			}
			else
			{
				_lookup.Remove(path);
				_cachedPaths.Remove(path);
			}
		}

		private void LateUpdate()
		{
			_validationTimer -= Time.unscaledDeltaTime;
			if (!_isWorldReady || _validationTimer > 0f || _cachedPaths.Count == 0)
			{
				return;
			}
			// Grows the pool of per-thread states up to maxValidationThreads; the states are
			// reused across batches.
			for (int i = _threadStates.Count; i < maxValidationThreads; i++)
			{
				_threadStates.Add(new ThreadState
				{
					endIndex = 0,
					startIndex = 0
				});
			}
			// Spaces batches so the whole list is covered about once per _validationTime. For
			// example, 4 threads of 50 paths with 1000 paths over 4.5 seconds gives 200 / 222.2,
			// about 0.9 seconds, capped at 4.5.
			_validationInterval = Mathf.Min((float)maxValidationThreads * (float)maxPathsPerThread / ((float)_cachedPaths.Count / _validationTime), _validationTime);
			_validationTimer = _validationInterval;
			// Blocks the main thread for up to one second while the previous batch finishes,
			// because the shared list is about to be rewritten.
			_validationWaitHandle.WaitOne(1000);
			if (_runningThreadCount > 0)
			{
				Debug.LogError("Validation threads took too long or stalled");
			}
			_cachedPathsForValidation.Clear();
			int batchSize = Mathf.Min(maxPathsPerThread * maxValidationThreads, _cachedPaths.Count - _validationStartIndex);
			// When the start index has reached the end of the list, it wraps to zero and nothing
			// is validated this frame.
			if (batchSize <= 0)
			{
				_validationStartIndex = 0;
				return;
			}
			for (int j = 0; j < batchSize; j++)
			{
				if (_validationStartIndex + j >= _cachedPaths.Count)
				{
					break;
				}
				_cachedPathsForValidation.Add(_cachedPaths[_validationStartIndex + j]);
			}
			if (_cachedPathsForValidation.Count == 0)
			{
				Debug.LogError("No paths for validation enqueued");
				return;
			}
			// For example, 130 paths at 50 per thread need 3 threads of up to 44 paths each,
			// giving slices 0–44, 44–88 and 88–130.
			int threadCount = Mathf.Min(Mathf.CeilToInt((float)_cachedPathsForValidation.Count / (float)maxPathsPerThread), maxValidationThreads);
			int pathsPerThread = Mathf.CeilToInt((float)_cachedPathsForValidation.Count / (float)threadCount);
			_validationWaitHandle.Reset();
			int sliceStart = 0;
			// The count is set before any work is queued, so a fast worker cannot bring it to zero
			// and signal early.
			_runningThreadCount = threadCount;
			for (int k = 0; k < threadCount; k++)
			{
				_threadStates[k].startIndex = sliceStart;
				_threadStates[k].endIndex = Mathf.Min(sliceStart + pathsPerThread, _cachedPathsForValidation.Count);
				_threadStates[k].threadId = k;
				sliceStart = _threadStates[k].endIndex;
				if (ThreadPool.QueueUserWorkItem(_validationThreadCallback, _threadStates[k]))
				{
					// Each queued worker moves the start index forward by one slice, wrapping
					// modulo the registered count.
					_validationStartIndex = (_validationStartIndex + pathsPerThread) % _cachedPaths.Count;
				}
				else
				{
					// A worker that was never queued will never decrement the count, so the count
					// is lowered here instead.
					Interlocked.Decrement(ref _runningThreadCount);
				}
			}
		}

		private void ValidationWorker(object state)
		{
			try
			{
				ThreadState threadState = (ThreadState)state;
				for (int i = threadState.startIndex; i < threadState.endIndex; i++)
				{
					CachedPath cachedPath = _cachedPathsForValidation[i];
					cachedPath.isValid = cachedPath.ValidatePath();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// ValidatePath exceptions are caught so they do not escape the pool thread. The
				// last worker to finish sets the handle that the next LateUpdate waits on.
				if (Interlocked.Decrement(ref _runningThreadCount) == 0)
				{
					_validationWaitHandle.Set();
				}
			}
		}

		private void Awake()
		{
			_threadStates = new List<ThreadState>();
			// The delegate is created once and reused by every queued work item.
			_validationThreadCallback = ValidationWorker;
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			_isWorldReady = true;
		}
	}
}
