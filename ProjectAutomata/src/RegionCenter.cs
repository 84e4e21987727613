/*
 * When the world becomes ready, whether new or loaded, copies the configured panel name onto the
 * building.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
public class RegionCenter : BuildingBehaviour, IWorldReadyListener {
	[FormerlySerializedAs("_buildingPanelName")]
	public string buildingPanelName;

	public void OnWorldBecameReady(bool isLoadedFromSavegame) {
		building.buildingPanelName = buildingPanelName;
	}
}
}
