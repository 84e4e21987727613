/*
 * Specializes the sequential pooled entity manager for dispatch tickets: it creates handles with
 * the ticket already cached, reads ids from the handle, builds new pooled tickets and clears them
 * on return. After a load, once the base load step has run, it calls each stored ticket's
 * AfterSavegameLoad so that ongoing jobs are hooked again.
 */
namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class VehicleDispatchTicketManager : SequentialPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>
    {
        protected override VehicleDispatchTicketHandle CreateHandle(VehicleDispatchTicket entity, ulong id)
        {
            return new VehicleDispatchTicketHandle(id, entity);
        }

        protected override ulong GetEntityId(VehicleDispatchTicketHandle handle)
        {
            return handle.id;
        }

        protected override VehicleDispatchTicket PoolConstructor()
        {
            return new VehicleDispatchTicket();
        }

        protected override void PoolOnReturn(VehicleDispatchTicket entity)
        {
            entity.Clear();
        }

        public override void AfterSavegameLoad()
        {
            base.AfterSavegameLoad();
            // Making sure that the vehicle dispatch ticket after load is in proper state
            foreach (var pair in _entities)
            {
                pair.Value.AfterSavegameLoad();
            }
        }
    }
}
