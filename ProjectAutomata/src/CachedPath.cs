using System.Collections.Generic;

namespace ProjectAutomata
{
	public class CachedPath
	{
		public int origin { get; private set; }
		public int destination { get; private set; }
		public NetworkManager network { get; private set; }
		
		/// <summary>
		/// False until a path request exists and has finished.
		/// </summary>
		public bool isReady => _path?.isReady ?? false;
		public bool wasFound => isReady && _path.wasFound;
		public float pathUpdateTime { get; private set; }
		public List<int> tiles => wasFound ? _path.tiles : null;

		/// <summary>
		///  This is used to signal to the path owner that the path is not valid anymore.
		///  The path will check itself for validity on the next update.
		///  This serves the purpose of avoiding unnecessary path requests.
		/// </summary>
		public bool isValid = true;

		/// <summary>
		/// Becomes null-dereferencing after Clear resets the network.
		/// </summary>
		private PathfinderInstance pathfinder => network.vehiclePathfinder;
		private Path _path;
		private PathRebuildManager.PathRecalcTask _recalcTask;
		private object _pathLock = new object();
		
		public CachedPath()
		{
		}

		public CachedPath(int origin, int destination, NetworkManager network)
		{
			Initialize(origin, destination, network);
		}
		
		public void Initialize(int origin, int destination, NetworkManager network)
		{
			// Clear returns any pooled path first, so a reused CachedPath never keeps an old
			// route.
			Clear();
			this.origin = origin;
			this.destination = destination;
			this.network = network;
		}

		public void Clear()
		{
			if (_path != null)
			{
				lock (_pathLock)
				{
					_path.WaitForReady(-1);
					Pathfinding.pathPool.Return(_path);
					_path = null;
				}
			}
			_recalcTask = null;
			origin = -1;
			destination = -1;
			network = null;
			// Negative infinity marks the path as never updated.
			pathUpdateTime = float.NegativeInfinity;
			isValid = true;
		}

		public bool TryGetPath(out List<int> path)
		{
			path = wasFound ? _path.tiles : null;
			return path != null;
		}
		
		public void UpdatePath(float time, bool shouldRecalcPaths = true, PathfinderArguments pathfinderArguments = null)
		{
			UpdatePathIfNeeded(shouldRecalcPaths, pathfinderArguments);
			// The time is recorded even when the update returned early or only started an async
			// search.
			pathUpdateTime = time;
		}

		private void UpdatePathIfNeeded(bool shouldRecalcPaths, PathfinderArguments pathfinderArguments)
		{
			// Early break if path still updating async.
			if (_path != null && !_path.isReady)
				return;

			// When a new search was started, recalculation waits for a later update.
			if (FindPathIfNeeded(pathfinderArguments))
				return;

			if (shouldRecalcPaths)
			{
				RecalcPathIfNeeded(pathfinderArguments);
			}
		}

		private bool FindPathIfNeeded(PathfinderArguments pathfinderArguments)
		{
			if (_path != null)
			{
				// Validates locally only when no PathValidationManager exists. Otherwise isValid
				// is set from outside.
				if (!ManagerBehaviour<PathValidationManager>.instance)
				{
					isValid = ValidatePath();
				}
				
				if (_path.wasFound && isValid)
				{
					return false;
				}

				lock (_pathLock)
				{
					// Blocks until the pathfinder has finished with the path before it is returned
					// to the pool.
					_path.WaitForReady(-1);
					Pathfinding.pathPool.Return(_path);
				}
			}

			lock (_pathLock)
			{
				_path = network?.vehiclePathfinder.FindPath(origin, destination, pathfinderArguments);
			}
			return true; // Path potentially still being found
		}

		/// <summary>
		/// If path is ready, check if it's valid (path should be removed if not) and return true, otherwise return false.
		/// </summary>
		public bool ValidatePath()
		{
			bool validationResult = false;
			lock (_pathLock)
			{
				validationResult = _path != null && _path.isReady && _path.wasFound && pathfinder.ValidatePath(_path);
			}
			return validationResult;
		}

		private bool RecalcPathIfNeeded(PathfinderArguments pathfinderArguments)
		{
			// Relies on _path being non-null here. UpdatePathIfNeeded only reaches this point
			// after FindPathIfNeeded returned false, which requires a found path.
			if (!_path.wasFound)
				return false;

			// At most one rebuild task runs at a time.
			if (_recalcTask == null && ManagerBehaviour<PathRebuildManager>.instance.NeedsRebuild(this))
			{
				_recalcTask = ManagerBehaviour<PathRebuildManager>.instance.Rebuild(pathfinder, origin, destination, pathfinderArguments);
				return true; // Path potentially still being found.
			}
			// A task that has not succeeded yet stays pending and is checked again on later
			// updates.
			if (_recalcTask != null && _recalcTask.success)
			{
				if (_path != null)
				{
					lock (_pathLock)
					{
						Pathfinding.pathPool.Return(_path);
						_path = _recalcTask.path;
					}
				}
				_recalcTask = null;
			}
			return false;
		}
	}
}
