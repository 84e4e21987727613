/*
 * When it starts, hands a stored tile path, plus optional parking and leaving point lists, to the
 * vehicle's mover. It stays running while the mover is initializing or moving. Setup keeps a
 * reference to the given list rather than a copy.
 */
namespace ProjectAutomata {
	using System.Collections.Generic;
	using UnityEngine;

	// Takes a path and makes the vehicle move over it using its vehicle's mover.
	// Extended by Aircraft movement:
	public class MovePathTask : Task
	{
		private List<int> _path;
		private ReadOnlyList<Vector3> _parkingPath;
		private ReadOnlyList<Vector3> _spawnPath;

		public MovePathTask(List<int> path, ReadOnlyList<Vector3> parkingPath = default, ReadOnlyList<Vector3> spawnPath = default)
		{
			Setup(path, parkingPath, spawnPath);
		}

		/// <summary>
		/// Used for reusable instances that are filled later by Setup.
		/// </summary>
		public MovePathTask()
		{
		}

		public void Setup(List<int> path, ReadOnlyList<Vector3> parkingPath = default, ReadOnlyList<Vector3> spawnPath = default)
		{
			_path = path;
			_parkingPath = parkingPath;
			_spawnPath = spawnPath;
		}

		protected override void StartTask()
		{
			vehicle.mover.Move(_path, _parkingPath, _spawnPath);
		}

		protected override bool UpdateTask() {
			return vehicle.mover.isInitializingOrMoving;
		}

		/// <summary>
		/// After a load, a busy mover means the move was already issued, so StartTask is skipped.
		/// Otherwise Move is called again with the stored path.
		/// </summary>
		public override void LoadedFromSavegame()
		{
			_isStarted = vehicle.mover.isInitializingOrMoving;
		}
	}
}
