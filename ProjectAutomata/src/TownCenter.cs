/*
 * Drives a town center building's panel tabs and ambiance sound. Once the world is ready, it picks
 * the sound from the settlement's tier and type, then listens for completed advancements and picks
 * the sound again when its own settlement advances; OnDestroy drops that subscription. The
 * advancement tab opens only when ValidateModule passes, while the contracts tab opens without any
 * check.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata {
	public class TownCenter : BuildingBehaviour, ILateWorldReadyListener, IBuildingPanelModuleValidator {
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule contractsModule;
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule advancementModule;
		[FormerlySerializedAs("audioSource")]
		public ProximityBasedAudioSource ambianceSoundAudioSource;
		
		public void OpenBuildingPanelContractsTab() {
			BuildingPanelHelper.OpenBuildingPanel(building, this.contractsModule);
		}

		public void OpenBuildingPanelAdvancementTab()
		{
			if (ValidateModule(this.advancementModule))
			{
				BuildingPanelHelper.OpenBuildingPanel(this.building, this.advancementModule);
			}
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
			UpdateAmbianceSound();
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<SettlementAdvancementCompletedEvent>(this, OnSettlementAdvanced);
		}

		private void OnDestroy() {
			if (ManagerBehaviour<EventDispatcher>.instance != null) {
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<SettlementAdvancementCompletedEvent>(this);
			}
		}
		
		private void OnSettlementAdvanced(SettlementAdvancementCompletedEvent e) {
			// Events for other settlements are ignored.
			if (e.settlementAdvancement.settlement == settlement) {
				UpdateAmbianceSound();
			}
		}

		private void UpdateAmbianceSound() {
			ambianceSoundAudioSource.audioEvent =
				settlement.tier.GetAmbianceSound(settlement.type);
		}

		public bool IsValidatorForModule(BuildingPanelModule module)
		{
			// This building acts as validator for the advancement module alone.
			return module==this.advancementModule;
		}

		public bool ValidateModule(BuildingPanelModule module)
		{
			// True only when the active player holds the permit for the building's region and the
			// settlement is currently advancing; the module argument is not consulted.
			return ManagerBehaviour<PermitManager>.instance.GetPermitOwner(this.building.region,null)==Player.activeActor 
			       && this.settlement.advancement.isAdvancing;
		}
	}
}
