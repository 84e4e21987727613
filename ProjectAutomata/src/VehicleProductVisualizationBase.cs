/*
 * Base for vehicle components that react to what the vehicle carries. It routes storage pulls,
 * puts and post-load notifications to the virtual OnStorageChanged. It also offers
 * carryingProduct, which is the first available product or null when storage is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class VehicleProductVisualizationBase : VehicleBehaviour, IVisualizationChangedListener
    {
		public bool isCarryingProduct => !vehicle.productStorage.isEmpty;
		public ProductDefinition carryingProduct
		{
			get
			{
				if (isCarryingProduct)
				{
					// A pooled list is borrowed and returned before the result is passed back.
					List<ProductDefinition> productList = ListPool<ProductDefinition>.Get();
					vehicle.productStorage.WriteAvailableProducts(productList);
					ProductDefinition carrying = productList.FirstOrDefault();
					ListPool<ProductDefinition>.Return(productList);
					return carrying;
				}
				return null;
			}
		}

		protected virtual void Awake()
		{
			vehicle.productStorage.onPull += StorageEvent;
			vehicle.productStorage.onPut += StorageEvent;

			// Storage is read again after a savegame load.
			vehicle.onVehicleAfterSavegameLoad += OnStorageChanged;
		}

		protected virtual void OnDestroy()
		{
			vehicle.productStorage.onPull -= StorageEvent;
			vehicle.productStorage.onPut -= StorageEvent;

			vehicle.onVehicleAfterSavegameLoad -= OnStorageChanged;
		}

		private void StorageEvent(ProductDefinition definition, int amount, IActor deliverer = null)
		{
			OnStorageChanged();
		}

		protected virtual void Start()
		{
			//Call explicitely in start, otherwise we cant start coroutines if we have no visualization.
			OnStorageChanged();
		}

		protected virtual void OnStorageChanged()
		{
		}

		public virtual void OnVisualizationChanged(GameObject visualization)
		{
		}
	}
}
