/*
 * Extends a dispatch row with warehouse data: the warehouse, the push or pull operation, a
 * dispatch cost, and a client lookup cached per target. Whether the row is enabled is read live
 * from whether the warehouse accepts the target's product for this operation. ToggleDispatch flips
 * that acceptance.
 */
namespace ProjectAutomata
{
    public class WarehouseDispatchViewModel : DispatchViewModel
    {
        public Warehouse warehouse { get; set; }
        public override bool canBeToggled => true;
        public override bool hasCost => dispatchCost > 0;
        
        public Warehouse.Operation dispatchType { get; set; }

        private LazyComponentRef<IWarehouseClient> _client;
        /// <summary>
        /// Null when there is no target; otherwise the lookup is cached until SetTarget clears it.
        /// </summary>
        public IWarehouseClient client => targetBuilding ? _client.Get(targetBuilding) : null;

        public float dispatchCost { get; set; }
        public string dispatchCostString => Currency.ToString(dispatchCost, CurrencyFormat.AUTO, null);
        /// <summary>
        /// Zero when the target has no warehouse client.
        /// </summary>
        public int warehouseCount => client?.warehousesInRange.count ?? 0;

        public bool enabled =>
            targetBuilding
            && warehouse
            && warehouse.Accepts(targetBuilding, product, dispatchType, Warehouse.AutoWhOperationValidation.IGNORE_TRANSPORT_PRIORITY);

        public override void SetTarget(Building targetBuilding)
        {
            base.SetTarget(targetBuilding);

            // Clears the cached client so that the next read looks it up on the new target.
            _client.Clear();
        }
        
        public void ToggleDispatch()
        {
            if (!warehouse)
            {
                return;
            }
            // The current state is read before the event and the update so that the update can set
            // its opposite.
            var isEnabled = warehouse.Accepts(targetBuilding, product, dispatchType, Warehouse.AutoWhOperationValidation.IGNORE_TRANSPORT_PRIORITY);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ToggleDispatchEvent(false));
            warehouse.UpdateOperation(targetBuilding, product, dispatchType, !isEnabled);
        }
    }
}
