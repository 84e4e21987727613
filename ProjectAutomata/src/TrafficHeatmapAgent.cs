using UnityEngine;

namespace ProjectAutomata
{
	public class TrafficHeatmapAgent : VehicleBehaviour, IWorldReadyListener
	{
		private Transform _transform;

		private void Awake()
		{
			_transform = transform;
		}

		/// <summary>
		/// Resetting idle time on enable and disable clamps leftover heat so arriving or leaving
		/// does not count as standing still.
		/// </summary>
		private void OnEnable()
		{
			TrafficHeatmapManager.instance?.RegisterToHeatmap(_transform);
			TrafficHeatmapManager.instance?.ResetIdleTime(Tile.GetIndex(transform.position));
		}

		private void OnDisable()
		{
			TrafficHeatmapManager.instance?.DeregisterFromHeatmap(_transform);
			TrafficHeatmapManager.instance?.ResetIdleTime(Tile.GetIndex(transform.position));
		}

		/// <summary>
		/// Runs after the world is ready so the heatmap arrays exist; vehicles loaded with locking
		/// off are taken out of the heatmap again.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// because we can load from a save where vehicles had locking disabled, we need to disable this again
			// if we would add this later, it would result in a nullreference because the array wouldnt be initialized yet
			var lockOverride = vehicle.GetComponent<VehicleLockOverride>();

			if(lockOverride && lockOverride.disableLocking)
				TrafficHeatmapManager.instance.DeregisterFromHeatmap(_transform);
		}
	}
}
