/*
 * Builds button view models once at Start: one per building asset whose category falls within the
 * module owner's prefab category. The list is sorted by uiOrder and the final entry is flagged
 * isLast. Each entry reports its cost and name, and whether the owner can build it with the
 * owner's tech tree unlocking it. Build starts node placement, hides the panel window until build
 * mode ends, and highlights the owner's outline.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata {
	/// <summary>
	/// View model for the MultiModuleOwner building buttons
	/// </summary>
	public class MultiModuleOwnerButtonsViewModel : BuildingPanelModuleViewModel<MultiModuleOwner> {
		
		#region View models

		public class ModulePrefabViewModel {
			public MultiModuleOwnerButtonsViewModel panel;
			public MultiModuleOwner owner;
			public Building prefab;

			// Biding to building prefabs
			public string cost => Currency.ToString(prefab.GetLocalPlayerCost());
			public string prefabName => prefab.buildingName;
			public SVGImporter.SVGAsset icon { get; set; }
			
			public bool canBuild => owner.CanBuild(prefab) && owner.building.GetOwner().techTree.IsBuildingUnlocked(prefab);
            
			// Meta
			public bool isLast { get; set; }
			
			// Methods
			public void Build() {
				owner?.StartBuildNode(prefab);
				panel.buildingPanel?.window?.HideTillBuildModeDisabled();
				var outline = owner.GetComponent<BuildingOutline>();
				if (outline) {
					outline.ToggleHighlight(true, true);
				}			
			}
		}
		
		#endregion
		
		#region Bindings

		public List<ModulePrefabViewModel> modulePrefabs { get; } = new List<ModulePrefabViewModel>();
		
		#endregion
		
		private void Start() {
			UpdateModules();
		}
		
		/// <summary>
		/// Runs only from Start, so the list is filled once and never cleared.
		/// </summary>
		private void UpdateModules() {
			// Update module Buttons UI
			if (moduleTarget) {
				var buildings = GameData.instance.GetAssets<Building>();
				foreach (var building in buildings) {
					if (building.category.IsInCategory(moduleTarget.prefabsCategory)) {
						modulePrefabs.Add(new ModulePrefabViewModel {
							prefab = building,
							owner = moduleTarget,
							panel = this,
							icon = building.svgIcon
						});
					}
				}
				// Sorting happens before flagging, so isLast marks the final entry in display
				// order.
				modulePrefabs.Sort((lhs, rhs) => lhs.prefab.uiOrder.CompareTo(rhs.prefab.uiOrder));
				for (var i = 0; i < modulePrefabs.Count; i++) {
					modulePrefabs[i].isLast = i == modulePrefabs.Count - 1;
				}
				ListPool<Building>.Return(buildings);
			}
		}
	}
}
