/*
 * Charges for a vehicle dispatched from a product seller. The paying agent sends the dispatch cost
 * to the State's money agent and the sale price to the selling building's owner. The payer is the
 * destination's owner, or the active player when playerAlwaysPaysDeliveries is set. The same
 * choice decides which actor the dispatch cost formula is evaluated for.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
[SavegameEntityComponent]
public class ProductSellerTransportRequestPaymentHandler : TransportRequestPaymentHandlerBehaviour {
	[GameDataObjectProperty(typeof(MoneyBillCategory))]
	public MoneyBillCategory productBillCategory;

	[GameDataObjectProperty(typeof(MoneyBillCategory))]
	public MoneyBillCategory dispatchBillCategory;
	
	[GameDataObjectProperty(typeof(Formula))]
	public Formula dsipatchCostFormula;

	private LazyComponentRef<IProductSeller> _productSeller;
	private IProductSeller productSeller => _productSeller.Get(this);
	
	public Stat soldToPlayer;

	public bool playerAlwaysPaysDeliveries;

	public override float PayVehicleDispatch(TransportRequest request, Vehicle vehicle) {
		float costOfDispatch = GetVehicleDispatchCost(request, vehicle);
        float salePrice = productSeller.GetSalePrice(request.product, request.destination.owner);

        var recipient = State.instance.Get<IMoneyAgent>();
        var sender = GetPayingAgent(request.destination);

        ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(sender, recipient, costOfDispatch, dispatchBillCategory, vehicle.transform.position);
        ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(sender, building.GetOwner().Get<IMoneyAgent>(), salePrice,
	        productBillCategory, vehicle.transform.position, 0.2f);

        soldToPlayer?.SetValue(1, true);

        // The caller gets both amounts together: a dispatch cost of 10 and a sale price of 125
        // return 135.
        return costOfDispatch + salePrice;
	}

	private IMoneyAgent GetPayingAgent(BuildingLogistics destination) {
		if (!playerAlwaysPaysDeliveries) {
			return destination.owner.Get<IMoneyAgent>();
		}
		return Player.activeActor.Get<IMoneyAgent>();
	}

	/// <returns>Estimated amount of dollar cost of dispatch for logistics.
	/// </returns>
	public override float GetVehicleDispatchCost(BuildingLogistics origin, BuildingLogistics destination, Vehicle vehicle, int distance, int productAmount) {
		// Without a formula the dispatch is free and this returns 0.
		if (!dsipatchCostFormula) {
			return 0;
		}
		// Evaluating the formula for the payer's actor makes the cost follow whoever pays.
		var actor = GetPayingAgent(destination).actor;
		var args = GetDispatchCostFormulaArguments(origin, vehicle, distance, productAmount, actor);
		return (float)dsipatchCostFormula.Evaluate(args);
	}
}
}
