/*
 * Starts building-placement mode with the configured headquarters prefab and, once it is built,
 * stores that building as the active player's hq.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class HQConstructionBarUIViewModel : MonoBehaviour
	{
		[UnityEngine.SerializeField]
		[GameDataObjectProperty(typeof(Building))]
		private Building _hqPrefab;

		public bool menuEntryActive => BuildBuildingMode.instance.enabled && BuildBuildingMode.instance.currentPrefab == _hqPrefab;

		public void StartBuildMode()
		{
			BuildBuildingMode.instance.PrepareAndStart(_hqPrefab, OnHqBuilt);
		}

		private void OnHqBuilt(Building building)
		{
			((IPlayer)Player.activeActor).hq = building;
		}
	}
}
