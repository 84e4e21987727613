/*
 * Feeds tile change events into a rebuild strategy and runs queued path recalculations through a
 * pathfinder. OnWorldBecameReady picks the filtering or the simple strategy and subscribes to tile
 * events. Rebuild enqueues a task and returns it so the caller can poll its path. Update starts at
 * most one queued task per frame, once the delay timer has run out and, if required, the previous
 * path is ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class PathRebuildManager : ManagerBehaviour<PathRebuildManager>, IWorldReadyListener
	{
		public class PathRecalcTask
		{
			public Path path;

			public PathfinderInstance pathfinder;

			public int start;

			public int target;

			public PathfinderArguments arguments;

			/// <summary>
			/// True only when a path object exists, has finished, and found a route.
			/// </summary>
			public bool success => path != null && path.isReady && path.wasFound;
		}

		[SerializeField]
		private float _tileUpdateDelay;

		[SerializeField]
		[FormerlySerializedAs("_updatePersistance")]
		private float _updatePersistence = 600f;

		[SerializeField]
		private float _recalcDelay;

		[SerializeField]
		private bool _filterUpdatedTiles = true;

		[SerializeField]
		private bool _waitForTask;

		private PathRecalcTask _currentTask;

		private float _recalcTimer;

		private IRoadRebuildUpdateStrategy _rebuild;

		private Queue<PathRecalcTask> _tasks = new Queue<PathRecalcTask>();

		private PathfinderArguments _argumentsCache = new PathfinderArguments();

		private void HandleTileUpdateEvent(TileUpdateEvent e)
		{
			// Changes are stamped with unscaled time, the same clock the strategies compare
			// against.
			_rebuild.RegisterChange(Time.unscaledTime, e.allTiles);
		}

		public bool NeedsRebuild(CachedPath cachedPath)
		{
			return _rebuild.NeedsRebuild(cachedPath);
		}

		public PathRecalcTask Rebuild(PathfinderInstance pathfinder, int start, int target, PathfinderArguments arguments)
		{
			PathRecalcTask pathRecalcTask = new PathRecalcTask
			{
				path = null,
				start = start,
				target = target,
				pathfinder = pathfinder,
				arguments = arguments
			};
			_tasks.Enqueue(pathRecalcTask);
			return pathRecalcTask;
		}

		public void Update()
		{
			if (!ManagerBehaviour<World>.instance.isWorldReady)
			{
				return;
			}
			_recalcTimer -= Time.unscaledDeltaTime;
			// With _waitForTask off, a new task may start whatever the state of the current one.
			// With it on, the previous task's path must exist and be ready.
			bool mayStartTask = _currentTask == null || !_waitForTask || (_currentTask.path != null && _currentTask.path.isReady);
			if (_tasks.Count > 0 && mayStartTask && _recalcTimer < 0f)
			{
				_currentTask = _tasks.Dequeue();
				(_currentTask.arguments ?? _currentTask.pathfinder.standardArguments).CopyTo(_argumentsCache);
				_argumentsCache.options |= PathfinderOptions.MULTITHREADED;
				_currentTask.path = _currentTask.pathfinder.FindPath(_currentTask.start, _currentTask.target, _argumentsCache);
				// Adding the delay rather than assigning it keeps any overshoot. With a 0.5 delay
				// and the timer at -0.1, the timer becomes 0.4.
				_recalcTimer += _recalcDelay;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (_filterUpdatedTiles)
			{
				TierModule module = ConnectivityNetworks.Road.realityLayer.GetModule<TierModule>();
				// Uses the movement coefficient of the last road tier, or 1 when the road layer
				// has no tier module.
				float roadCoefficient = module?.GetMovementCoefficient(module.tiers.count - 1) ?? 1f;
				_rebuild = new FilteringRoadRebuildUpdate(_tileUpdateDelay, _updatePersistence, roadCoefficient);
			}
			else
			{
				_rebuild = new SimpleRoadRebuildUpdate(_tileUpdateDelay);
			}
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<TileUpdateEvent>(this, HandleTileUpdateEvent);
		}

		protected override void OnDestroy()
		{
			// The dispatcher may already be destroyed during teardown, so Unity's object truth
			// test is checked before unsubscribing.
			if (ManagerBehaviour<EventDispatcher>.instance)
			{
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<TileUpdateEvent>(this);
			}
			base.OnDestroy();
		}
	}
}
