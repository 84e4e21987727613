/*
 * Presents a building's storage in its panel: slot counts, fill ratio, and one row model per
 * stored product with send-to-warehouse state and actions. The products getter reconciles a pooled
 * row list with the storage's current products on every read, reusing rows by index so the same
 * list instance is always returned. Row models call back into this module for CanSend and for
 * destination selection. Destination selection gives a free manual-destination slot to the product
 * and opens destinationsModule.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata;

public class ProductStorageUIView : BuildingPanelModuleViewModel
{
	public class ProductUIViewModel
	{
		public ProductStorageUIView module { get; set; }

		public ProductDefinition product { get; set; }

		public IProductStorage storage { get; set; }

		public int amount { get; set; }

		/// <summary>
		/// When sending is unavailable, both canSendToWarehouse and warehouseHasNoSpace are false;
		/// otherwise exactly one of them is true, depending on whether this row's amount can be
		/// sent.
		/// </summary>
		public bool canSendToWarehouse
		{
			get
			{
				if (module.canSendToClosestWarehouse)
				{
					return module.CanSend(product, amount);
				}
				return false;
			}
		}

		public bool warehouseHasNoSpace
		{
			get
			{
				if (module.canSendToClosestWarehouse)
				{
					return !module.CanSend(product, amount);
				}
				return false;
			}
		}

		public void BeginSelectingDestinationForProduct()
		{
			module.BeginSelectingDestinationForProduct(product);
		}
	}

	[GameDataObjectProperty(typeof(BuildingPanelModule))]
	public BuildingPanelModule destinationsModule;

	/// <summary>
	/// Rows trimmed from _products go back into this pool and are handed out again when the list
	/// grows.
	/// </summary>
	private ObjectPool<ProductUIViewModel> _productPool = new ObjectPool<ProductUIViewModel>(() => new ProductUIViewModel());

	private List<ProductUIViewModel> _products = new List<ProductUIViewModel>();

	public LazyComponentRef<SendToWarehouseOperation> _sendOperation;

	public IProductStorage storage => building?.storage;

	public SendToWarehouseOperation sendOperation => _sendOperation.Get(building);

	public int slots => storage?.GetSlots() ?? 0;

	public int freeSlots => storage?.freeSlots ?? 0;

	public int occupiedSlots => storage?.occupiedSlots ?? 0;

	public float storedPercentage
	{
		get
		{
			// Zero slots gives 0 instead of dividing; 3 occupied of 12 slots gives 0.25.
			if (slots <= 0)
			{
				return 0f;
			}
			return (float)occupiedSlots / (float)slots;
		}
	}

	public bool showStorageSlotCount => !(storage is ProductSpecificProductStorage);

	public bool canSendToClosestWarehouse => sendOperation?.canSend ?? false;

	public bool isEmpty => storage?.isEmpty ?? true;

	public bool CanSend(ProductDefinition product, int amount)
	{
		return sendOperation?.CanSend(product, amount) ?? false;
	}

	public List<ProductUIViewModel> products
	{
		get
		{
			// Without storage, the same list instance comes back emptied.
			if (storage == null)
			{
				_products.Clear();
				return _products;
			}
			List<ProductDefinition> list = ListPool<ProductDefinition>.Get();
			storage.WriteAvailableProducts(list);
			// Trims rows from the end down to the new product count and returns them to the pool;
			// with 5 rows and 3 products, indices 4 and 3 are released.
			for (int j = _products.Count - 1; j >= list.Count; j--)
			{
				_productPool.Return(_products[j]);
				_products.RemoveAt(j);
			}
			// Ordinal name order keeps rows in the same order between reads; capitals sort before
			// lowercase letters.
			list.Sort((ProductDefinition x, ProductDefinition y) => string.Compare(x.productName, y.productName, StringComparison.Ordinal));
			for (int i = 0; i < list.Count; i++)
			{
				ProductDefinition product = list[i];
				ProductUIViewModel productUIViewModel;
				// Existing rows are overwritten in place; only freshly pooled rows need the
				// back-reference to this module.
				if (i < _products.Count)
				{
					productUIViewModel = _products[i];
				}
				else
				{
					productUIViewModel = _productPool.Get();
					productUIViewModel.module = this;
					_products.Add(productUIViewModel);
				}
				productUIViewModel.product = product;
				productUIViewModel.storage = storage;
				productUIViewModel.amount = storage.Count(list[i], true, true);
			}
			// The temporary list can go back to ListPool here because its contents have already
			// been copied into the rows.
			ListPool<ProductDefinition>.Return(list);
			return _products;
		}
	}

	public void Dump(ProductDefinition definition)
	{
		storage.Clear(definition);
	}

	public void DumpAll()
	{
		storage.Clear(null);
	}

	public void SendToWarehouse(ProductDefinition product)
	{
		sendOperation?.Send(product);
	}

	public void BeginSelectingDestinationForProduct(ProductDefinition product)
	{
		// Only the active player's own building may pick destinations; otherwise, or when there is
		// no ManualDestinationManager, the call does nothing.
		if (!building || (object)building.GetOwner() != Player.activeActor)
		{
			return;
		}
		ManualDestinationManager component = building.GetComponent<ManualDestinationManager>();
		if (!component)
		{
			return;
		}
		ManualDestinationSlot slotWithoutDestination = component.GetSlotWithoutDestination();
		if (slotWithoutDestination != null)
		{
			ManagerBehaviour<TooltipManager>.instance.CloseProductTooltip();
			// Before the slot is assigned, the AUTO_WH option is cleared from the building's
			// logistics. The slot is then unpaused and given the product, and destination
			// selection starts in the destinations module.
			building.logistics.options &= ~LogisticsUserOptions.AUTO_WH;
			slotWithoutDestination.paused = false;
			slotWithoutDestination.product = product;
			buildingPanel.SelectModule(destinationsModule).GetComponent<DestinationsPanelViewModel>().BeginDestinationSelection(slotWithoutDestination);
		}
	}
}
