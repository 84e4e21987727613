/*
 * Groups logistic request actions into tickets, one per origin network user within a single call.
 * Each action is merged into the ticket already opened for its origin user in this batch.
 * Otherwise a new pooled handle is taken from the ticket entity manager, initialized with the
 * action and appended to the output list. The lookup dictionary is cleared at the end, so grouping
 * never spans calls, and CreateAndStartTickets then starts each ticket.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class LogisticTicketFactory
    {
        private Dictionary<LogisticNetworkUser, LogisticActionTicketHandle> _tickets = new Dictionary<LogisticNetworkUser, LogisticActionTicketHandle>();

        public List<LogisticActionTicketHandle> CreateTickets(List<LogisticRequestAction> actions, List<LogisticActionTicketHandle> preAlloc = null)
        {
            // A pooled list is fetched only when the caller passed none; a list that is passed in
            // is appended to, not cleared.
            ListPool<LogisticActionTicketHandle>.GetIfNull(ref preAlloc);

            foreach (var item in actions)
            {
                var originUser = item.originUser;
                LogisticActionTicketHandle logisticActionTicketHandle;

                if (_tickets.TryGetValue(originUser, out logisticActionTicketHandle))
                {
                    logisticActionTicketHandle.AddDelivery(item);
                }
                else
                {
                    logisticActionTicketHandle = ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.GetHandle();
                    logisticActionTicketHandle.Initialize(item);
                    _tickets[originUser] = logisticActionTicketHandle;

                    preAlloc.Add(logisticActionTicketHandle);
                }
            }

            // Emptied so the next call cannot merge actions into handles from this batch.
            _tickets.Clear();
            return preAlloc;
        }

        public List<LogisticActionTicketHandle> CreateAndStartTickets(List<LogisticRequestAction> actions, List<LogisticActionTicketHandle> preAlloc = null)
        {
            preAlloc = CreateTickets(actions, preAlloc);
            // Every ticket in the list is started, including any the caller had already put in
            // preAlloc.
            foreach (var t in preAlloc)
            {
                t.StartTicket();
            }

            return preAlloc;
        }
    }
}
