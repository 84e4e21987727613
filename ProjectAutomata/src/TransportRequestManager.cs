/*
 * Pools transport requests for a sequential entity manager. Each handle wraps an id together with
 * its request, and the id is read back from the handle. Requests returned to the pool are cleared.
 * After a savegame load, every stored request runs its own load step once the base load has
 * finished.
 */
namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 200)]
    public class TransportRequestManager : SequentialPooledEntityManager<TransportRequestHandle, TransportRequest>, IWorldReadyListener
    {
        protected override TransportRequestHandle CreateHandle(TransportRequest entity, ulong id)
        {
            return new TransportRequestHandle(id, entity);
        }

        protected override ulong GetEntityId(TransportRequestHandle handle)
        {
            return handle.id;
        }

        protected override TransportRequest PoolConstructor()
        {
            return new TransportRequest();
        }

        protected override void PoolOnReturn(TransportRequest request)
        {
            // Clearing keeps a reused request from carrying old data.
            request.Clear();
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();

            foreach (var entry in _entities)
                entry.Value.AfterSavegameLoad();
        }
    }
}
