/*
 * Pooled, savegame-managed store of logistic action tickets, each reached through a handle that
 * carries its ticket id. A ticket returned to the pool is cleared. After a load, each stored
 * ticket gets its own AfterSavegameLoad call once the base has restored the entities.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 300)]
    public class LogisticTicketManager : SequentialPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>
    {
        protected override LogisticActionTicketHandle CreateHandle(LogisticActionTicket entity, ulong id)
        {
            return new LogisticActionTicketHandle(id, entity);
        }

        protected override ulong GetEntityId(LogisticActionTicketHandle handle)
        {
            return handle.ticketId;
        }

        protected override LogisticActionTicket PoolConstructor()
        {
            return new LogisticActionTicket();
        }

        protected override void PoolOnReturn(LogisticActionTicket entity)
        {
            entity.Clear();
        }

        public override void AfterSavegameLoad()
        {
            // The base restore runs first, so _entities is filled before each ticket is revisited.
            base.AfterSavegameLoad();

            foreach (KeyValuePair<ulong, LogisticActionTicket> entity in _entities)
            {
                entity.Value.AfterSavegameLoad();
            }
        }
    }
}
