/*
 * Each frame shows or hides the configured objects according to the building's production
 * progress. An entry turns on once progress reaches its threshold and, when onlyIfWorking is set,
 * only while the building both can work and is working.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
public class ProgressSyncedObjectToggle : BuildingBehaviour {
	[Serializable]
	public class ConfigEntry {
		public GameObject target;
		[Range(0f, 1f)]
		public float progress;
		public bool onlyIfWorking = true;
	}

	private IProductionProgressProvider _productionProgressProvider;
	
	public ConfigEntry[] targets;

	private void SetObjectActiveState(GameObject go, bool active) {
		var particleSystems = ListPool<ParticleSystem>.Get();
		go.GetComponentsInChildren(particleSystems);
		// Objects without particle systems are toggled as GameObjects. Objects with them stay
		// active and only start or stop emitting, so live particles finish instead of vanishing.
		if (particleSystems.Count == 0) {
			if (go.activeSelf != active) {
				go.SetActive(active);
			}
			ListPool<ParticleSystem>.Return(particleSystems);
			
			return;
		}
		foreach (var ps in particleSystems) {
			if (ps.isEmitting != active) {
				if (active) {
					ps.Play();
				} else {
					ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
			}
		}
		ListPool<ParticleSystem>.Return(particleSystems);
	}

	private void Awake() {
		_productionProgressProvider = GetComponent<IProductionProgressProvider>();
	}

	private void Update() {
		var progress = _productionProgressProvider.GetProductionProgress();
		var isWorking = building.IsStateFlagSet(BuildingStateFlags.CanWork) && building.IsStateFlagSet(BuildingStateFlags.IsWorking); 
		foreach (var obj in targets) {
			var active = progress >= obj.progress && (!obj.onlyIfWorking || isWorking);

			SetObjectActiveState(obj.target, active);
		}
	}
}
}
