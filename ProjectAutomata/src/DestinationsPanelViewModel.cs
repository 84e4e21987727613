/*
 * Drives a building-panel tab that chooses where a building's output goes: manual destination
 * slots, or automatic warehouse mode controlled by the AUTO_WH logistics flag. Picking a
 * destination is a mode. BeginDestinationSelection hides other windows, blocks building-panel
 * opening, registers an Escape handler and, after a short delay, highlights the valid buildings
 * and draws a line to the mouse. A click on a snapped building, a popup choice, Escape or
 * destruction ends the mode through CancelDestinationSelection, which undoes those steps.
 * Auto-warehouse rows come from the push predictor and fill three view models preallocated in
 * Awake.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
namespace ProjectAutomata
{
	public class DestinationsPanelViewModel : BuildingPanelModuleViewModel
	{
		public BuildingOverviewUI destinationSelectionUi;
		[FormerlySerializedAs("_warehouseSelectionUI")]
		public BuildingOverviewUI warehouseSelectionUI;
		[GameDataObjectProperty(typeof(BuildingSelectionCategoryGroup))]
		public BuildingSelectionCategoryGroup warehousesGroup;
		/// <summary>
		/// Three models are created in Awake and refilled on each read of autoWhDispatches, indexed
		/// by prediction position.
		/// </summary>
		private readonly List<WarehouseDispatchViewModel> _autoWhDispatches = new List<WarehouseDispatchViewModel>();
		private readonly List<WarehouseDispatchViewModel> _visibleAutoWhDispatches = new List<WarehouseDispatchViewModel>();
		private LazyComponentRef<IWarehouseClient> _client = new LazyComponentRef<IWarehouseClient>();
		private LazyComponentRef<IWarehousePushPredictor> _pushPredictor = new LazyComponentRef<IWarehousePushPredictor>();
		private LazyComponentRef<ManualDestinationManager> _destinationsManager = new LazyComponentRef<ManualDestinationManager>();
		private List<Building> _buildingsToSnapTo = new List<Building>();
		private bool _isInDestinationSelectionMode;
		private float _showVisualizationDelay;
		private float _allowBuildingPanelOpenDelay;
		private int _selectionModeBuildingsHighlightStrength = 2;
		private ILogisticsUser logistics => base.building?.logistics;
		public IWarehouseClient client => !base.building ? null : _client.Get(base.building);
		public IWarehousePushPredictor pushPredictor => !base.building ? null : _pushPredictor.Get(base.building);
		public ManualDestinationManager destinationsManager => !base.building ? null : _destinationsManager.Get(base.building);
		public bool canUseAutoWarehouseMode => client != null && pushPredictor != null;
		/// <summary>
		/// Manual mode applies when the building lacks a warehouse client or push predictor, or
		/// when AUTO_WH is clear. With both components present but no logistics user, it reads as
		/// auto mode.
		/// </summary>
		public bool isManualModeActive => !canUseAutoWarehouseMode || ((logistics != null) ? ((logistics.options & LogisticsUserOptions.AUTO_WH) == 0) : false);
		public bool isAutoWarehouseModeActive => !isManualModeActive;
		public bool canUseAutoPushTargetMode => canUseAutoWarehouseMode && client.warehousesInRange.count > 0;
		/// <summary>
		/// True while warehouses are in range and client.manualTarget is false.
		/// </summary>
		public bool isAutoPushTargetModeActive => canUseAutoPushTargetMode && !client.manualTarget;
		public bool noWarehousesWarningVisible => isAutoWarehouseModeActive && client.warehousesInRange.count == 0;
		public List<WarehouseDispatchViewModel> autoWhDispatches
		{
			get
			{
				// The visible list is cleared and refilled on every get, so a caller holding it
				// across reads sees it change.
				_visibleAutoWhDispatches.Clear();
				if (!isAutoWarehouseModeActive || client.warehousesInRange.count == 0)
				{
					return _visibleAutoWhDispatches;
				}
				List<PredictedRecurringTransport> predictedPush = pushPredictor.GetPredictedPush();
				for (int i = 0; i < predictedPush.Count; i++)
				{
					PredictedRecurringTransport predictedRecurringTransport = predictedPush[i];
					// Expects at most three predictions, the number of models created in Awake.
					WarehouseDispatchViewModel warehouseDispatchViewModel = _autoWhDispatches[i];
					warehouseDispatchViewModel.SetTarget(client.building);
					warehouseDispatchViewModel.warehouse = client.warehouse;
					warehouseDispatchViewModel.product = predictedRecurringTransport.definition;
					warehouseDispatchViewModel.estimatedAmount = predictedRecurringTransport.amount;
					warehouseDispatchViewModel.estimatedDays = Mathf.RoundToInt(predictedRecurringTransport.daysInterval);
					warehouseDispatchViewModel.destination = predictedRecurringTransport.warehouse.building;
					// With a road path, the path length is the distance and a predicted dispatch
					// cost is fetched. Without one, the straight tile distance is rounded and the
					// cost is 0.
					if (client.transport.TryGetPath(predictedRecurringTransport.warehouse.logistics, ConnectivityNetworks.Road, out var path))
					{
						warehouseDispatchViewModel.distance = path.Count;
						warehouseDispatchViewModel.dispatchCost = client.GetPredictedVehicleDispatchCost(ConnectivityNetworks.Road, predictedRecurringTransport.warehouse.logistics);
					}
					else
					{
						warehouseDispatchViewModel.distance = Mathf.RoundToInt(Tile.Distance(client.building.transform.position, predictedRecurringTransport.warehouse.transform.position));
						warehouseDispatchViewModel.dispatchCost = 0f;
					}
					_visibleAutoWhDispatches.Add(warehouseDispatchViewModel);
				}
				// The predicted list goes back to its pool after use, so it must not be held
				// afterwards.
				ListPool<PredictedRecurringTransport>.Return(predictedPush);
				return _visibleAutoWhDispatches;
			}
		}
		/// <summary>
		/// Counts the rows built by the last autoWhDispatches read, not a fresh prediction.
		/// </summary>
		public int autoWhDispatchCount => _visibleAutoWhDispatches.Count;
		public int validJobCount
		{
			get
			{
				int count = 0;
				foreach (ManualDestinationSlot slot in destinationsManager.slots)
				{
					if (slot.hasValidDestinationAndProduct)
					{
						count++;
					}
				}
				return count;
			}
		}
		public bool infiniteSlots => destinationsManager?.infiniteSlots ?? false;
		public int jobCount => destinationsManager.slotCount;
		public ManualDestinationSlot selectedSlot { get; private set; }
		public bool destinationSelectionPopupVisible { get; private set; }
		public bool warehouseSelectionPopupVisible { get; private set; }
		public bool anyPopupVisible => destinationSelectionPopupVisible || warehouseSelectionPopupVisible;
		public bool hasCycles => client?.canPull ?? false;
		/// <summary>
		/// Without auto-warehouse support, cycles read as 0 and infinite.
		/// </summary>
		public int awhCycles => !canUseAutoWarehouseMode ? 0 : client.cycles;
		public bool awhInfiniteCycles => !canUseAutoWarehouseMode || client.infiniteCycles;
		public List<ManualDestinationSlot> slots => destinationsManager?.slots;
		/// <summary>
		/// Click-to-select, with its window hiding and Escape handler, is off while a tutorial
		/// runs.
		/// </summary>
		private bool canClickBuildingToSelectDestination => !ManagerBehaviour<TutorialManager>.instance.isTutorialActive;
		public void ToggleAutoWarehouseMode()
		{
			if (logistics != null)
			{
				if (isManualModeActive)
				{
					// Flips the flag in place, which also flips isManualModeActive and
					// isAutoWarehouseModeActive.
					logistics.options |= LogisticsUserOptions.AUTO_WH;
				}
				else
				{
					logistics.options &= ~LogisticsUserOptions.AUTO_WH;
				}
			}
		}
		public void ToggleAutoPushTargetMode()
		{
			if (client != null)
			{
				if (isAutoPushTargetModeActive)
				{
					// In auto push target mode this pins the closest warehouse as the target.
					// Otherwise it sets the warehouse to null.
					client.warehouse = client.closestWarehouse;
				}
				else
				{
					client.warehouse = null;
				}
			}
		}
		private void Update()
		{
			if (canClickBuildingToSelectDestination)
			{
				HandleClickToSelect();
			}
		}
		private void HandleClickToSelect()
		{
			// Counts down in unscaled time so a paused game still finishes it. When the delay
			// reaches zero, building panels may open again.
			if (_allowBuildingPanelOpenDelay > 0f)
			{
				_allowBuildingPanelOpenDelay -= Time.unscaledDeltaTime;
				if (_allowBuildingPanelOpenDelay <= 0f)
				{
					ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
				}
			}
			// When the delay set by BeginDestinationSelection runs out, the snap list is built,
			// the buildings are highlighted, and the line and overlay are shown.
			if (_showVisualizationDelay > 0f)
			{
				_showVisualizationDelay -= Time.unscaledDeltaTime;
				if (_showVisualizationDelay <= 0f)
				{
					RefreshBuildingsToSnapTo();
					ToggleHighlightBuildingsToSnapTo(true);
					ShowVisualization();
				}
			}
			UpdateDestinationSelectionInput();
		}
		private void UpdateDestinationSelectionInput()
		{
			// A left click acts only while the target line snaps to a building, and
			// SelectDestination still validates that building.
			if (_isInDestinationSelectionMode && Input.GetMouseButtonDown(0) && BuildingToTargetLine.instance && BuildingToTargetLine.instance.buildingCurrentlySnappedTo)
			{
				SelectDestination(BuildingToTargetLine.instance.buildingCurrentlySnappedTo);
			}
		}
		private void RefreshBuildingsToSnapTo()
		{
			_buildingsToSnapTo.Clear();
			// Snap targets are exactly the buildings listed in the destination UI's groups, so the
			// same filters apply.
			destinationSelectionUi.UpdateAllGroups();
			foreach (BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel group in destinationSelectionUi.groups)
			{
				foreach (BuildingOverviewUI.BuildingViewModel building in group.buildings)
				{
					_buildingsToSnapTo.Add(building.building);
				}
			}
		}
		private void ToggleHighlightBuildingsToSnapTo(bool value)
		{
			foreach (Building buildingToSnapTo in _buildingsToSnapTo)
			{
				if (buildingToSnapTo != null && buildingToSnapTo.outline != null)
				{
					if (value)
					{
						// Strength 2 while selecting. Releasing restores the default color and
						// strength 1.
						buildingToSnapTo.outline.SetObjectHighlightStrength(_selectionModeBuildingsHighlightStrength);
					}
					else
					{
						buildingToSnapTo.outline.SetObjectHighlightColorToDefault();
						buildingToSnapTo.outline.SetObjectHighlightStrength(1);
					}
					buildingToSnapTo.outline.ToggleHighlight(value);
				}
			}
		}
		[UsedImplicitly]
		public void CancelSelection()
		{
			CancelDestinationSelection();
		}
		public void CancelDestinationSelection(float allowBuildingPanelOpeningDelay = 0.1f)
		{
			// Returns early outside selection mode, so repeated calls run the cleanup only once.
			if (!_isInDestinationSelectionMode)
			{
				return;
			}
			if (base.building && base.building.outline)
			{
				base.building.outline.SetObjectHighlightStrength(1);
				base.building.outline.SetObjectHighlightColorToDefault();
				base.building.outline.ToggleHighlight(true, true);
			}
			// Zeroing the delay stops a pending highlight from appearing after the cancel.
			_showVisualizationDelay = 0f;
			ToggleHighlightBuildingsToSnapTo(false);
			_buildingsToSnapTo.Clear();
			selectedSlot = null;
			destinationSelectionPopupVisible = false;
			warehouseSelectionPopupVisible = false;
			HideVisualization();
			// A zero delay, as from Escape or OnDestroy, allows panel opening at once. A positive
			// delay leaves the event to HandleClickToSelect or OnDisable.
			if (allowBuildingPanelOpeningDelay <= 0f)
			{
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
			}
			else
			{
				_allowBuildingPanelOpenDelay = allowBuildingPanelOpeningDelay;
			}
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(ShowAllHiddenWindowsEvent));
			_isInDestinationSelectionMode = false;
			ManagerBehaviour<EscapeControl>.instance.UnRegisterHandler(EscapeCancelDestinationSelection);
		}
		public void BeginDestinationSelection(ManualDestinationSlot slot)
		{
			// Ends any running selection first, so switching slots does not stack handlers or
			// highlights.
			CancelDestinationSelection(0.1f);
			selectedSlot = slot;
			destinationSelectionPopupVisible = true;
			if (canClickBuildingToSelectDestination)
			{
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new HideAllWindowsExceptThisEvent(windowController));
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(RestrictBuildingPanelOpeningEvent));
				// Registered at priority int.MaxValue and removed again in
				// CancelDestinationSelection.
				ManagerBehaviour<EscapeControl>.instance.RegisterHandler(EscapeCancelDestinationSelection, int.MaxValue);
				if (ChooseDestinationMapOverlay.instance)
				{
					ChooseDestinationMapOverlay.instance.Show(base.building);
				}
			}
			if (base.building.outline)
			{
				base.building.outline.SetObjectHighlightStrength(_selectionModeBuildingsHighlightStrength);
				// The source building takes the line's snapped color while selecting.
				base.building.outline.SetObjectHighlightColor(BuildingToTargetLine.instance.snappedColor);
				base.building.outline.ToggleHighlight(true);
			}
			// Delays the snap list and highlights by 0.56 seconds after selection begins.
			_showVisualizationDelay = 0.56f;
			_isInDestinationSelectionMode = true;
		}
		private void ShowVisualization()
		{
			if (BuildingToTargetLine.instance)
			{
				BuildingToTargetLine.instance.ShowBetweenBuildingAndMouse(base.building, _buildingsToSnapTo);
			}
			if (ChooseDestinationMapOverlay.instance)
			{
				ChooseDestinationMapOverlay.instance.Show(base.building, _buildingsToSnapTo);
			}
		}
		private void HideVisualization()
		{
			if (BuildingToTargetLine.instance)
			{
				BuildingToTargetLine.instance.Hide();
			}
			if (ChooseDestinationMapOverlay.instance)
			{
				ChooseDestinationMapOverlay.instance.Hide();
			}
		}
		public void BeginWarehouseSelection()
		{
			CancelDestinationSelection();
			warehouseSelectionPopupVisible = true;
			// Sets the selection flag so the next cancel runs and closes this popup. No windows
			// are hidden and no delay is started here.
			_isInDestinationSelectionMode = true;
		}
		public void SelectDestination(Building destination)
		{
			// A building rejected by the destination UI's filter leaves selection mode running.
			if (ValidateDestination(destination))
			{
				selectedSlot.destination = destination.logistics;
				CancelDestinationSelection();
			}
		}
		public void SelectSource(ManualDestinationSource source)
		{
			// Changes only the slot's source, and selection mode stays open.
			selectedSlot.source = source;
		}
		private bool ValidateDestination(Building building)
		{
			return destinationSelectionUi.FilterBuilding(building);
		}
		public void SelectWarehouse(Building building)
		{
			client.warehouse = building.GetComponent<Warehouse>();
			CancelDestinationSelection();
		}
		public void IncrementAwhCycles()
		{
			client.cycles++;
		}
		public void DecrementAwhCycles()
		{
			client.cycles--;
		}
		private void Awake()
		{
			_autoWhDispatches.Add(new WarehouseDispatchViewModel());
			_autoWhDispatches.Add(new WarehouseDispatchViewModel());
			_autoWhDispatches.Add(new WarehouseDispatchViewModel());
			List<BuildingSelectionCategoryGroup> destinationGroups = new List<BuildingSelectionCategoryGroup>();
			GameData.instance.GetAssets(destinationGroups);
			// Only groups flagged isManualDestinationGroup feed the destination picker.
			destinationGroups.RemoveAll((BuildingSelectionCategoryGroup group) => !group.isManualDestinationGroup);
			destinationSelectionUi.SetModels(destinationGroups);
			warehouseSelectionUI.SetModels(new List<BuildingSelectionCategoryGroup> { warehousesGroup });
			// The warehouse popup lists only warehouses inside the client's range. The lambda
			// reads client each time it filters.
			warehouseSelectionUI.customFilters.Add((Building building) => building.GetComponent<Warehouse>() && client.warehousesInRange.Contains(building.GetComponent<Warehouse>()));
		}
		private bool EscapeCancelDestinationSelection()
		{
			// Escape ends selection with no delay, so panel opening is allowed at once, and the
			// handler returns true.
			CancelDestinationSelection(0f);
			return true;
		}
		private void OnDestroy()
		{
			CancelDestinationSelection(0f);
			if (ManagerBehaviour<EscapeControl>.instance)
			{
				// Unregisters unconditionally, which also covers the case where the cancel above
				// returned early.
				ManagerBehaviour<EscapeControl>.instance.UnRegisterHandler(EscapeCancelDestinationSelection);
			}
		}
		/// <summary>
		/// Sends the event still deferred by a finished selection (the panel closed or its tab
		/// left), since no later Update would.
		/// </summary>
		private void OnDisable()
		{
			if (_allowBuildingPanelOpenDelay > 0f)
			{
				_allowBuildingPanelOpenDelay = 0f;
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
			}
		}
	}
}
