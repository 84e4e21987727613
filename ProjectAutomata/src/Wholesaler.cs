/*
 * Lets a building buy products from other actors at a marked-up market price. Buy requests name
 * the products it wants. CanAccept admits deliveries only of requested products and never from the
 * building's owner, and every put into storage triggers a payment from the owner to the deliverer.
 * The price per unit is the global market's final price times saleMarkup, so a final price of 10
 * with the default 1.25 markup costs 12.5 per unit. Stored amounts can include a linked
 * warehouse's stock.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	[System.Serializable]
	public class BuyRequest {
		public bool active;
		public ProductDefinition product;
		public int amount;

		public bool infinite {
			// An amount of int.MaxValue marks an unlimited request.
			get { return amount >= int.MaxValue; }
		}
	}

	public class Wholesaler : BuildingBehaviour, ILogisticsAcceptControl, IBuildingPanelModuleValidator {
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule destinationModule;
		[SavegameSerialized]
		public List<BuyRequest> requests;
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory buyBillCategory;
		public float saleMarkup = 1.25f;
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule wholesalerModule;

		private LazyComponentRef<IWarehouseClient> _warehouseClient;
		public IWarehouseClient warehouseClient {
			get { return _warehouseClient.Get(this); }
		}

		private void Awake() {
			// The handler is registered in Awake and removed in OnDestroy, so payments happen only
			// while the component exists.
			storage.onPut += OnStoragePut;
		}
		
		private void OnDestroy() {
			storage.onPut -= OnStoragePut;
		}

		private void OnStoragePut(ProductDefinition product, int amount, IActor deliverer) {
			// The owner pays the deliverer GetProductPrice, the price of one unit, for each unit
			// that was put.
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(building.GetOwner().money, deliverer.money,
				GetProductPrice(product) * amount, buyBillCategory, transform.position);
		}

		public float GetMarkup() {
			return saleMarkup;
		}

		public float GetProductPrice(ProductDefinition productDefinition) {
			return ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(productDefinition) * GetMarkup();
		}

		public float GetRequestedAmount(ProductDefinition productDefinition) {
			// Amounts are summed as long so that several large or unlimited requests cannot
			// overflow int before the result is converted to float.
			return requests.Where(r => r.product == productDefinition).Sum(r => (long)r.amount);
		}

		public bool HasRequestForProduct(ProductDefinition productDefinition) {
			return requests.Any(r => r.product == productDefinition);
		}

		public int GetStoredAmount(ProductDefinition product) {
			int amount = storage.Count(product, false, false);
			if (warehouseClient.warehouse) {
				amount += warehouseClient.warehouse.storage.Count(product, false, false);
			}
			return amount;
		}

		public int GetReservedInStorage(ProductDefinition product) {
			int actualStoredAmount = storage.Count(product, false, false);
			int wholesaleStoragePortion = storage.Count(product);
			// Difference between the two storage counts, never negative; counts of 8 and 5 give 3.
			int inflowAmount = actualStoredAmount - wholesaleStoragePortion;
			return Mathf.Max(0, inflowAmount);
		}

		public void CancelRequest(BuyRequest request) {
			requests.Remove(request);
		}

		public BuyRequest MakeRequest(ProductDefinition product, int amount) {
			BuyRequest request = new BuyRequest() {
				active = true,
				amount = amount,
				product = product
			};
			requests.Add(request);
			return request;
		}

		#region Implementation of ILogisticsAcceptControl

		public bool CanAccept(IActor actor, ProductDefinition product) {
			if (actor == building.GetOwner()) {
				return false;
			}
			// Any matching request is enough, whatever its active flag or amount.
			foreach (BuyRequest request in requests) {
				if (request.product == product) {
					return true;
				}
			}
			return false;
		}

		#endregion
		#region Implementation of IBuildingPanelModuleValidator

		public bool IsValidatorForModule(BuildingPanelModule module) {
			return module==(BuildingPanelModule)wholesalerModule;
		}

		public bool ValidateModule(BuildingPanelModule module) {
			// The wholesaler panel module passes only for actors other than the owner.
			return building.GetOwner()!=Player.activeActor;
		}

		#endregion
	}
}
