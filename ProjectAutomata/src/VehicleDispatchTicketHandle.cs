/*
 * Value handle that names a pooled dispatch ticket by its id, which is its only saved field, and
 * forwards calls to the ticket it resolves through the pooled entity manager. Resolution is lazy
 * and cached inside the struct, so each copy keeps its own cache. Equality and hashing use only
 * the id.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public struct VehicleDispatchTicketHandle : IEquatable<VehicleDispatchTicketHandle>
    {
        public static VehicleDispatchTicketHandle INVALID = new VehicleDispatchTicketHandle(SequentialPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>.INVALID_ID);

        [SavegameSerialized]
        private ulong _id;

        /// <summary>
        /// Filled at creation by the manager or on first access; it is not saved, so a loaded
        /// handle resolves again.
        /// </summary>
        private VehicleDispatchTicket _cache;

        private VehicleDispatchTicket _ticket
        {
            get
            {
                if (_cache == null)
                {
                    _cache = ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.GetEntity(this);
                }
                return _cache;
            }
        }

        public ulong id => _id;

        /// <summary>
        /// False when no manager instance exists, as well as when the manager has no entity for
        /// this id.
        /// </summary>
        public bool IsValidHandle => ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.HasEntity(this) ?? false;

        /// <summary>
        /// state, dispatcher and the event accessors have no null guard, so they need a resolvable
        /// ticket; the other forwarders fall back to null, 0 or false.
        /// </summary>
        public VehicleDispatchTicketState state { set => _ticket.state = value; get => _ticket.state; }

        public VehicleDispatcher dispatcher => _ticket.dispatcher;

        public List<Vehicle> dispatchedVehicles => _ticket?.dispatchedVehicles;

        public int jobsQueued => _ticket?.jobsQueued ?? 0;

        public bool hasDeliveries => _ticket?.hasDeliveries ?? false;

        public event Action<VehicleDispatchTicketHandle> deliveriesCompleted
        {
            add
            { _ticket.deliveriesCompleted += value; }

            remove
            { _ticket.deliveriesCompleted -= value; }
        }

        public VehicleDispatchTicketHandle(ulong id)
        {
            _id = id;
            _cache = null;
        }

        public VehicleDispatchTicketHandle(ulong id, VehicleDispatchTicket ticket)
        {
            _id = id;
            _cache = ticket;
        }

        public void Cancel()
        {
            _ticket?.Cancel();
        }

        public Job DequeueJob()
        {
            return _ticket?.DequeueJob();
        }

        public bool DeregisterVehicle(Vehicle vehicle)
        {
            return _ticket?.DeregisterVehicle(vehicle) ?? false;
        }

        public void EnqueueJob(Job job)
        {
            _ticket?.EnqueueJob(job);
        }

        public void InitializeTicket(VehicleDispatcher dispatcher)
        {
            _ticket?.InitializeTicket(dispatcher);
        }

        public void RegisterVehicle(Vehicle vehicle)
        {
            _ticket?.RegisterVehicle(vehicle);
        }

        public override int GetHashCode()
        {
            // Folds the 64-bit id into the int range; for example, id 2147483648 gives 1.
            return (int)(_id % int.MaxValue);
        }

        /// <summary>
        /// List.Remove and lookups with the default comparer go through this, so handles with equal
        /// ids match whatever their caches hold.
        /// </summary>
        public bool Equals(VehicleDispatchTicketHandle other)
        {
            return other._id == _id;
        }

        public override string ToString()
        {
            // The invalid branch avoids dispatcher, which needs a resolvable ticket.
            return !IsValidHandle ? $"TICKET: Invalid ID: {_id}" : $"TICKET: {_id}, {dispatcher.building}, jobs: {jobsQueued}, {state}";
        }
    }
}
