/*
 * Binds one manual destination slot and its manager to a row of UI controls. Commands change the
 * slot, or the destination's product storage, directly. Getters mostly null-propagate, so an unset
 * slot reads as zero, false or empty. Start builds the source list once: a depot entry for the
 * manager's own building, followed by the manager's source prefabs in uiOrder. SetSourcePrefab
 * maps a chosen prefab back to a live source. The min and max steppers use wrapping rules rather
 * than plain clamping.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	/// <summary>
	/// View model for the selection slots processing logistic route data
	/// </summary>
	public class ManualDestinationSlotViewModel : MonoBehaviour, IProductSelectionSlotCustomBehaviour {

		#region Biding methods

		// Behavior
		public void ToggleTemplatePause() { if (slot != null) { slot.paused = !slot.paused; } }
		/// <summary>
		/// Only toggles when the slot allows waiting for full vehicles.
		/// </summary>
		public void ToggleFillVehicles() { if (canWaitTillVehicleFull) { slot.waitTillVehicleFull = !slot.waitTillVehicleFull; } }
		public void ToggleAutoMaxAmount() { slot.autoMaxAccepted = !slot.autoMaxAccepted; }
		public void IncrementMaxAmount(int amount) { AddToMaxAmount(amount); }
		public void DecrementMaxAmount(int amount) { AddToMaxAmount(-1 * amount); }
		public void IncrementMinAmount(int amount) { AddToMinAmount(amount); }
		public void DecrementMinAmount(int amount) { AddToMinAmount(-1 * amount); }
		public void SetProduct(ProductDefinition definition) {
			if (slot == null) {
				return;
			}
			slot.product = definition;
		}
		
		// Controls
		public void Clear() { destinationsManager.ClearSlot(slot); }
		public void LookAtDestination() { var destination = slot?.destination; if (!destination) { return; } ManagerBehaviour<CameraManager>.instance.LookAt(destination.building, LookAtMovementType.IMMEDIATE, 1f); }
		/// <summary>
		/// The parsed value is passed unchanged to the destination storage for the slot's current
		/// product.
		/// </summary>
		public void SetMaxAmount(string value) { if (int.TryParse(value, out var result)) { slot?.destination?.productStorage.SetMaxAccepted(productDefinition, result); } }
		/// <summary>
		/// Values above 99 become int.MaxValue. For example, "150" becomes int.MaxValue and "40"
		/// stays 40.
		/// </summary>
		public void SetMinAmount(string value) { if (int.TryParse(value, out var result)) { if (slot != null) slot.minStoredAtSource = result > 99 ? int.MaxValue : result; } }
		
		#endregion


		#region Properties bound to UI

		// Errors
		public bool hasDestination => slot?.destination;
		public bool hasError => slot?.hasError ?? false;
		public string error { get {
			if (!hasError) {
				return string.Empty;
			}
			// The message comes from the notification registered for this slot. It is null when no
			// notification exists.
			var notification = ManagerBehaviour<NotificationManager>.instance.GetNotificationForContext(slot);
			return notification?.message;
		} }
		
		// Destination info
		public string destinationName => slot?.destination?.userName;
		public SVGImporter.SVGAsset destinationIcon => slot?.destination?.building.svgIcon;

		// Transportation
		public int distance => slot.distance;
		public float dispatchCost => slot.dispatchCost;
		public string dispatchCostString => Currency.ToString(dispatchCost);

		// Settlements
		public SettlementBase settlement => slot?.destination?.settlement;
		public string settlementName => settlement?.settlementName;
		public bool hasSettlement => settlement;
		
		// Products
		public ProductDefinition productDefinition => slot?.product;
		public bool hasProduct => productDefinition;
		public bool hasProductAndDestination => (hasProduct && slot?.destination);
		
		// Amount
		public int maxAmount => slot?.maxAcceptedAtDestination ?? 0;
		public bool autoMaxAmount => slot?.autoMaxAccepted ?? false;
		/// <summary>
		/// Shown only when the destination building has a ShopWarehouseClient component.
		/// </summary>
		public bool showMaxAmountToggle => slot != null && slot.destination && slot.destination.GetComponent<ShopWarehouseClient>();
		public int minAmount => slot?.minStoredAtSource ?? 0;
		public bool maxAmountIsInfinite => slot == null || slot.destinationAcceptsInfiniteAmount;
		public bool minAmountIsInfinite => slot == null || slot.sourceKeepsAll; 
		public bool canSetMaxAccepted { get {
			// Manual limits are blocked while the automatic maximum is on, and for destinations
			// with infinite storage.
			return !autoMaxAmount && slot != null && slot.destination && slot.destination.storage is not InfiniteStorage;
		} }
		
		// Logistics
		private ILogisticsUser logistics => !destinationsManager ? null : _logistics.Get(destinationsManager);
		public List<ProductDefinition> outgoingProducts => logistics?.outgoing;
		public bool advancedSelection => logistics?.canAcceptAndProvideAll ?? false;
		public bool paused => slot?.paused ?? false;
		public bool canWaitTillVehicleFull => slot?.canWaitTillVehicleFull ?? false;
		public bool waitTillVehicleFull => slot?.waitTillVehicleFull ?? false;
		public bool hasMultipleOutgoingProducts => outgoingProducts?.Count > 1;
		/// <summary>
		/// The depot entry is always present, so this needs at least one additional source.
		/// </summary>
		public bool canSelectSources => sources.Count > 1 && slot.destination && slot.destination.building.manualDestinations;
		
		public List<ManualSlotDepotItemViewModel> sources { get; } = new List<ManualSlotDepotItemViewModel>();

		public bool hasInfiniteStorage { get {
			if (slot == null || !slot.destinationManager) {
				return false;
			}
			// A stored count at int.MaxValue is read as infinite storage.
			return slot.productsInStorage >= int.MaxValue;
		} }
		
		public int productsInStorage { get {
			if (slot == null || !slot.destinationManager) {
				return 0;
			}
			// Capped for display; for example, 150 stored shows as 99.
			return Mathf.Min(99, slot.productsInStorage);
		} }

		#endregion

		public ManualDestinationSlot slot;
		public ManualDestinationManager destinationsManager;

		#region Delegate property getters
		
		private LazyComponentRef<ILogisticsUser> _logistics;

		#endregion
		
		/// <summary>
		/// Matches live sources by the ManualDestinationSource on their building's prefab. With no
		/// match, the slot's source is set to null.
		/// </summary>
		public void SetSourcePrefab(ManualDestinationSource sourcePrefab) {
			foreach (var source in destinationsManager.sources) {
				if (source.building.prefab.GetComponent<ManualDestinationSource>() == sourcePrefab) {
					slot.source = source;
					return;
				}
			}
			slot.source = null;
		} 
		
		/// <summary>
		/// The depot entry goes first, so it always sits at index 0 of sources.
		/// </summary>
		private void Start() {
			// Add depot source (null)
			sources.Add(
				new ManualSlotDepotItemViewModel {
					manualDestinations = destinationsManager,
					slot = slot,
					sourceBuildingPrefab = destinationsManager.building.prefab,
					sourcePrefab = null,
					icon = destinationsManager.graphIcon
				}
			);
			
			
			// Add other sources
			var sourcePrefabs = destinationsManager.GetSourcePrefabs(null);
			
			// Sorted in ascending uiOrder before the entries are appended after the depot.
			sourcePrefabs.Sort((lhs, rhs) => lhs.building.uiOrder.CompareTo(rhs.building.uiOrder));
			
			foreach (var sourcePrefab in sourcePrefabs) {
				sources.Add(
					new ManualSlotDepotItemViewModel {
						manualDestinations = destinationsManager,
						slot = slot,
						sourceBuildingPrefab = sourcePrefab.building,
						sourcePrefab = sourcePrefab,
						icon = sourcePrefab.GetComponent<LogisticNetworkUser>()?.graphIcon ?? sourcePrefab.building.svgIcon
					}
				);
			}
			
			// The pooled prefab list is returned once its entries are copied out.
			ListPool<ManualDestinationSource>.Return(sourcePrefabs);
		}
		
		/// <summary>
		/// Steps the destination's maximum with wraparound over the storage slots. Below 0 it wraps
		/// to the slot count, and above the slot count it wraps to 0. For example, with 50 slots:
		/// 45 + 10 becomes 0, and 0 - 10 becomes 50.
		/// </summary>
		private void AddToMaxAmount(int value) {
			if (!hasProductAndDestination) {
				return;
			}
			var storage = slot?.destination?.productStorage;
			if (storage == null) {
				return;
			}
			var maxAmount = storage.GetMaxAccepted(productDefinition) + value;
			var slots = storage.GetSlots(productDefinition);
			storage.SetMaxAccepted(productDefinition, maxAmount < 0 ? slots : (maxAmount > slots ? 0 : maxAmount));
		}
		
		/// <summary>
		/// Cycles the minimum kept at source through 0..99 and int.MaxValue. When the source keeps
		/// everything, stepping up gives 0 and stepping down gives 99. From 0, stepping down gives
		/// int.MaxValue. From 99, stepping up gives int.MaxValue. Other values are clamped, so with
		/// step 5, 97 becomes 99 and 3 becomes 0.
		/// </summary>
		private void AddToMinAmount(int value) {
			if (!hasProduct) {
				return;
			}

			if (slot.sourceKeepsAll) {
				slot.minStoredAtSource = value > 0 ? 0 : 99;
				return;
			}
			if (slot.minStoredAtSource == 0) {
				slot.minStoredAtSource = value < 0 ? int.MaxValue : value;
				return;
			}
			if (slot.minStoredAtSource == 99) {
				slot.minStoredAtSource = value > 0 ? int.MaxValue : slot.minStoredAtSource + value;
				return;
			}
			slot.minStoredAtSource = Mathf.Clamp(slot.minStoredAtSource + value, 0, 99);
		}

		#region From Old Slot
		
		public string GetTooltip(ProductDefinition product) {
			return product.productName;
		}
		
		public bool IsEnabled(ProductDefinition product) {
			// Products with no recipes are always enabled. Otherwise at least one of their recipes
			// must be unlocked in the active player's tech tree.
			var recipes = RecipeDatabase.instance.GetRecipes(product);
			if (recipes.count <= 0) {
				return true;
			}
			foreach (var recipe in recipes) {
				if (Player.activeActor.techTree.IsRecipeUnlocked(recipe)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>	Gets stored amount. </summary>
		/// <param name="product">	The product. </param>
		/// <returns>	The stored amount. </returns>
		public int GetStoredAmount(ProductDefinition product) {
			return slot.destinationManager.storage.Count(product);
		}

		#endregion
	}
}
