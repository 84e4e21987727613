/*
 * A warehouse client that can push but never pulls. Its push prediction reports each stored
 * product at its current amount, with a zero day interval, against the active warehouse. Its pull
 * prediction and its list of products to send are both empty. As a result, the base class's push
 * routine has nothing to queue.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class WholesalerWarehouseClient : WarehouseClientBase, IWarehousePushPredictor, IWarehousePullPredictor
    {
        public override bool canPush => true;
        public override bool canPull => false;

        public List<PredictedRecurringTransport> GetPredictedPush(List<PredictedRecurringTransport> preAlloc = null)
        {
            // If the caller passes no list, one is taken from the pool; otherwise entries are
            // added to the caller's list.
            ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

            foreach (var product in storage)
            {
                // With no warehouse, no entries are added and the list is returned as it was
                // received.
                if (!warehouse)
                    break;

                preAlloc.Add(new PredictedRecurringTransport
                {
                    amount = product.amount,
                    daysInterval = 0f,
                    definition = product.definition,
                    warehouse = warehouse
                });
            }

            return preAlloc;
        }

        public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
        {
            ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
            return preAlloc;
        }

        protected override ReadOnlyList<Product> GetSendingProducts()
        {
            return new ReadOnlyList<Product>();
        }
    }
}
