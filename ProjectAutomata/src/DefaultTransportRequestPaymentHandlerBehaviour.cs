/*
 * Charges a payer for each vehicle dispatch, using a cost from a game-data formula, and reports
 * the month's total to analysis. PayVehicleDispatch gets the cost through the base class's request
 * overload. It sends that money from the payer to the State money agent and adds it to a running
 * total. The payer is the building owner, or the payer named by an info-provider component. At the
 * TimeManager month end, the total is logged and reset, so between resets it covers one in-game
 * month.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class DefaultTransportRequestPaymentHandlerBehaviour : TransportRequestPaymentHandlerBehaviour
    {
        [GameDataObjectProperty(typeof(Formula))]
        public Formula formula;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory billCategory;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition analysisItem;
        
        /// <summary>
        /// Running sum of dispatch costs charged since the last month end. It is
        /// savegame-serialized, so a save made mid-month keeps the partial total.
        /// </summary>
        [SavegameSerialized]
        private float _paidForTheMonth = 0;
        
        private LazyComponentRef<IDefaultTransportRequestPaymentHandlerInfoProvider> _paymentInfo = new LazyComponentRef<IDefaultTransportRequestPaymentHandlerInfoProvider>();
        /// <summary>
        /// Resolved lazily from this object. When no provider is found, GetPayingAgent falls back
        /// to the building owner's money agent.
        /// </summary>
        private IDefaultTransportRequestPaymentHandlerInfoProvider paymentInfo => _paymentInfo.Get(this);

        public override float PayVehicleDispatch(TransportRequest request, Vehicle vehicle)
        {
            var payingAgent = GetPayingAgent();
            var cost = GetVehicleDispatchCost(request, vehicle);
            
            // Money moves from the payer to the State's money agent, billed under billCategory at
            // the vehicle's position.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(payingAgent, State.instance.Get<IMoneyAgent>(), cost, billCategory, vehicle.transform.position);
            _paidForTheMonth += cost;
            return cost;
        }

        private IMoneyAgent GetPayingAgent()
        {
            IMoneyAgent agent;
            if (paymentInfo == null)
            {
                var owner = building.GetOwner();
                agent = owner.Get<IMoneyAgent>();
            }
            else
            {
                agent = paymentInfo.GetDispatchCostPayer();
            }

            return agent;
        }

        public override float GetVehicleDispatchCost(BuildingLogistics origin, BuildingLogistics destination, Vehicle vehicle, int distance, int productAmount)
        {
            // Without a formula every dispatch costs 0, so PayVehicleDispatch sends zero and adds
            // zero to the monthly total.
            if (!formula) { return 0; }

            // The payer's actor selects the difficulty parameters that become the formula's
            // difficulty argument.
            IActor actor = GetPayingAgent().actor;
            var formulaArguments = GetDispatchCostFormulaArguments(origin, vehicle, distance, productAmount, actor);
            
            return (float)formula.Evaluate(formulaArguments);
        }

        private void OnMonthEnd(GameDate gd)
        {
            if (analysis && analysisItem)
            {
                analysis.LogAnalysisData(analysisItem, _paidForTheMonth);
            }

            // The reset runs even when nothing is logged, so costs never carry into the next
            // month.
            _paidForTheMonth = 0;
        }

        private void Awake()
        {
            // Without an analysis component the item is not registered, and OnMonthEnd makes the
            // same check before logging.
            analysis?.InitializeAnalysisItemDefUsage(analysisItem);
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy()
        {
            // The TimeManager may already be gone during teardown, hence the check before
            // unsubscribing.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }
    }
}
