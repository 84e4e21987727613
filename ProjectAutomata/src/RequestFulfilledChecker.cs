/*
 * At each month end, checks every request on this object's logistic endpoint against its storage.
 * For each requested product with nothing in stock, it raises a zero-served event naming the
 * building's owner. Both components are looked up through lazy references when the month ends, and
 * the subscription lasts from Awake to OnDestroy.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class RequestFulfilledChecker : MonoBehaviour
    {
        private LazyComponentRef<IProductStorage> storage;
        private LazyComponentRef<LogisticNetworkEndpoint> endpoint;

        private void Awake()
        {
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }

        private void OnMonthEnd(GameDate date)
        {
            var ep = endpoint.Get(this);
            var st = storage.Get(this);

            foreach (var request in ep.requests)
            {
                var availableProduct = st.Count(request.product);

                // Only the stock level is checked; any positive count raises no event, whatever
                // the amount requested.
                if (availableProduct <= 0)
                {
                    ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RequestZeroServedEvent(request.product, ep.building.GetOwner()));
                }
            }
        }
    }
}
