/*
 * At each RandomAwait tick (every 3 to 5 unscaled seconds by default), sets the building's
 * IsWorking flag to whether its product storage holds anything. It registers with
 * CustomUpdateManager on enable to receive these ticks.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class LogisticalBuildingWorkingCheck : BuildingBehaviour, ICustomUpdateble
	{
		private void Awake()
		{
			_storage = GetComponent<IProductStorage>();
		}

		private void OnEnable()
		{
			ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
		}

		public void CustomUpdate()
		{
			if (updateInterval.Tick(Time.unscaledDeltaTime))
			{
				building.SetStateFlag(BuildingStateFlags.IsWorking, !_storage.isEmpty);
			}
		}

		public RandomAwait updateInterval = new RandomAwait
		{
			intervalMin = 3f,
			intervalMax = 5f
		};

		private IProductStorage _storage;
	}
}
