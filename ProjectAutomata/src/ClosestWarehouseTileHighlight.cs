/*
 * Helps building placement by showing the tile highlight of the active player's warehouse nearest
 * the mouse. It does this only while the building mode is enabled and only if the selected prefab
 * has a RecipeUser. Update finds when the mode turns on or off by comparing against the previous
 * frame. On enable, it remembers which warehouse highlights were already visible; on disable, it
 * hides the current one and shows the remembered ones again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ClosestWarehouseTileHighlight : MonoBehaviour
	{
		private TileHighlight _current;
		/// <summary>
		/// Warehouse highlights that were visible when build mode started, so they can be shown
		/// again when it ends.
		/// </summary>
		private readonly List<TileHighlight> _enabledBeforeBuildMode = new List<TileHighlight>();
		private bool _buildModeEnabledPrevFrame;

		private void OnBuildModeEnabled()
		{
			var all = ManagerBehaviour<BuildingManager>.instance.buildingsList;
			
			foreach (var building in all)
			{
				if (building.GetOwner() == Player.activeActor)
				{
					var warehouse = building.GetComponent<Warehouse>();

					if (warehouse)
					{
						var tileHighlight = warehouse.GetComponent<TileHighlight>();

						if (tileHighlight.visible)
						{
							_enabledBeforeBuildMode.Add(tileHighlight);
						}
					}
				}
			}
		}

		private void OnBuildModeDisabled()
		{
			if (_current)
			{
				_current.HideTilehighlight();
				_current = null;
			}

			foreach (var tileHighlight in _enabledBeforeBuildMode)
			{
				tileHighlight.ShowTilehighlight();
			}
			_enabledBeforeBuildMode.Clear();
		}
		
		private void UpdateClosestWarehouseTileHighlight()
		{
			var selected = BuildBuildingMode.instance.currentPrefab;

			// For prefabs without a RecipeUser, highlights are left as they are.
			if (!selected.GetComponent<RecipeUser>()) return;
			
			var closestDistance = float.PositiveInfinity;
			Warehouse closestWarehouse = null;

			var all = ManagerBehaviour<BuildingManager>.instance.buildingsList;
			
			foreach (var building in all)
			{
				if (building.GetOwner() == Player.activeActor)
				{
					var warehouse = building.GetComponent<Warehouse>();

					if (warehouse)
					{
						// Every owned warehouse is hidden first, including remembered ones, so
						// only the nearest stays visible. The remembered ones come back in
						// OnBuildModeDisabled.
						warehouse.GetComponent<TileHighlight>().HideTilehighlight();

						// Squared distance from the position of the tile under the mouse to the
						// warehouse building's transform.
						var distSq = (Tile.GetPosition(MousePos.tileIndex) - building.transform.position).sqrMagnitude;

						if (distSq < closestDistance)
						{
							closestDistance = distSq;
							closestWarehouse = warehouse;
						}
					}
				}
			}
			
			
			if (closestWarehouse)
			{
				_current = closestWarehouse.GetComponent<TileHighlight>();
				_current.ShowTilehighlight();
			}
		}
        
 		private void Update()
        {
	        bool isEnabled = BuildBuildingMode.instance.enabled;
	        // Enable and disable handling runs only on the frame the mode's state changes.
	        if (_buildModeEnabledPrevFrame != isEnabled)
	        {
		        if (isEnabled) OnBuildModeEnabled();
		        else OnBuildModeDisabled();
	        }

	        if (isEnabled)
	        {
		        UpdateClosestWarehouseTileHighlight();
	        }

	        _buildModeEnabledPrevFrame = isEnabled;
        }
	}
}
