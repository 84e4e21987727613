/*
 * Abstract building component that turns product move requests into pooled dispatch tickets and
 * releases fleet vehicles for their jobs at a capped daily rate. DeliverTo and PickUpFrom check
 * spare fleet capacity, create a ticket, add it to both _tickets and _dispatchQueue, and let the
 * subclass fill it through SetupTicket. Once the building is ready, CustomUpdate waits for the
 * dispatch interval; if the vehicle queue has room, DispatchNextVehicle then hands the head
 * ticket's next job to one pulled vehicle. When the fleet reports a returned vehicle, tickets with
 * no queued jobs and no vehicles out are retired and returned to the pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public abstract class VehicleDispatcher : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener,
        ICustomUpdateble
    {
        public JITVehicleFleet fleet;
        public float maxDispatchedVehiclesDaily = 1;
        public Stat vehicleTripsStat;
        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition dispatchCountAnalysisItemDef;

        /// <summary>
        /// Every live ticket created here, including ones whose jobs are all out on vehicles; a
        /// ticket leaves when its last vehicle returns or when it is canceled.
        /// </summary>
        [SavegameSerialized]
        protected List<VehicleDispatchTicketHandle> _tickets = new List<VehicleDispatchTicketHandle>();

        /// <summary>
        /// First-in, first-out list of tickets that still have jobs waiting for a vehicle.
        /// </summary>
        [SavegameSerialized]
        protected List<VehicleDispatchTicketHandle> _dispatchQueue = new List<VehicleDispatchTicketHandle>();

        [SavegameSerialized]
        protected int _dispatchedVehicleCountThisMonth;

        /// <summary>
        /// Saved so a partly elapsed interval survives a load.
        /// </summary>
        [SavegameSerialized]
        protected float _dispatchTimer;

        /// <summary>
        /// Set by either the built callback or world readiness; CustomUpdate does nothing until
        /// then.
        /// </summary>
        private bool _ready;

        private LazyComponentRef<VehicleQueue> _vehicleQueue;

        public ReadOnlyList<VehicleDispatchTicketHandle> tickets => new ReadOnlyList<VehicleDispatchTicketHandle>(_tickets);

        public ReadOnlyList<VehicleDispatchTicketHandle> dispatchQueue => new ReadOnlyList<VehicleDispatchTicketHandle>(_dispatchQueue);

        public int pendingJobCount
        {
            get
            {
                var pendingJobs = 0;
                foreach (var ticket in _dispatchQueue)
                {
                    pendingJobs += ticket.jobsQueued;
                }
                return pendingJobs;
            }
        }

        /// <summary>
        /// Inactive vehicles minus the jobs already promised to queued tickets. Example: 5 inactive
        /// vehicles and queued tickets with 2 and 1 jobs leave 2; the result can go negative.
        /// </summary>
        public int availableVehicles => fleet.inactiveVehicleCount - pendingJobCount;

        /// <summary>
        /// Example: 60 seconds per day and 2 dispatches per day give one dispatch every 30 seconds.
        /// </summary>
        private float dispatchInterval => ManagerBehaviour<TimeManager>.instance.secondsPerDay / maxDispatchedVehiclesDaily;

        public event Action<VehicleDispatcher, VehicleDispatchTicketHandle> ticketHandled;

        public event Action<VehicleDispatcher, VehicleDispatchTicketHandle, Vehicle> vehicleDispatched;

        private VehicleQueue vehicleQueue => _vehicleQueue.Get(this);

        public void OnBuilt(Building building)
        {
            _ready = true;
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            _ready = true;
        }

        public int GetMaxAmountForMove(ProductDefinition product)
        {
            // Example: 2 available vehicles with capacity 10 allow 20; a negative
            // availableVehicles makes every positive amount fail in MoveProduct.
            return fleet.infiniteAmount ? int.MaxValue : availableVehicles * fleet.GetVehicleCapacity(product);
        }

        public bool DeliverTo(
            ProductDefinition product,
            int amount,
            BuildingLogistics target,
            List<int> pathToTarget,
            List<int> pathFromTarget,
            out VehicleDispatchTicketHandle ticket)
        {
            return MoveProduct(product, amount, target, pathToTarget, pathFromTarget, TransportOperation.DELIVER_TO,
                out ticket);
        }

        public bool PickUpFrom(
            ProductDefinition product,
            int amount,
            BuildingLogistics target,
            List<int> pathToTarget,
            List<int> pathFromTarget,
            out VehicleDispatchTicketHandle ticket)
        {
            return MoveProduct(product, amount, target, pathToTarget, pathFromTarget, TransportOperation.PICKUP_FROM,
                out ticket);
        }

        private bool MoveProduct(
            ProductDefinition product,
            int amount,
            BuildingLogistics target,
            List<int> originToDestinationPath,
            List<int> destinationToOriginPath,
            TransportOperation operation,
            out VehicleDispatchTicketHandle ticket)
        {
            // Callers get INVALID whenever false is returned.
            ticket = VehicleDispatchTicketHandle.INVALID;

            var maxAmount = GetMaxAmountForMove(product);
            if (maxAmount < amount)
            {
                return false;
            }

            ticket = ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance.GetHandle();
            ticket.InitializeTicket(this);
            _tickets.Add(ticket);

            _dispatchQueue.Add(ticket);
            // SetupTicket runs after the ticket is already in both lists, so jobs it enqueues are
            // picked up by a later dispatch.
            SetupTicket(ticket, product, amount, target, originToDestinationPath, destinationToOriginPath, operation);

            return true;
        }

        protected abstract void SetupTicket(
            VehicleDispatchTicketHandle ticket,
            ProductDefinition product,
            int amount,
            BuildingLogistics target,
            List<int> originToDestinationPath,
            List<int> destinationToOriginPath,
            TransportOperation operation);

        public void OnTicketCanceled(VehicleDispatchTicketHandle ticket)
        {
            // Relies on handle equality by id, so any copy of the handle matches.
            var exists = _tickets.Remove(ticket);
            if (!exists)
            {
                Debug.LogError($"Invoked clean up for unknown ticket. {ticket}");
                return;
            }

            // A ticket missing from the dispatch queue is accepted once none of its jobs are still
            // queued; with jobs still queued, it is logged and not returned to the pool.
            if (_dispatchQueue.Remove(ticket) == false && ticket.jobsQueued > 0)
            {
                Debug.LogError($"Ticket with queued jobs not found in the dispatch queue. {ticket}");
                return;
            }

            // Handlers run before ReturnEntity, whose pool return clears the ticket.
            ticketHandled?.Invoke(this, ticket);
            ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.ReturnEntity(ticket);
        }

        /// <summary>
        /// Subtracts the interval instead of resetting to zero, so overshoot carries over. Example:
        /// interval 30, timer 29 and dt 2 give true and leave 1; at most one interval is consumed
        /// per call.
        /// </summary>
        private bool UpdateDispatchTimer(float dt)
        {
            _dispatchTimer += dt;
            if (_dispatchTimer < dispatchInterval)
            {
                return false;
            }

            _dispatchTimer -= dispatchInterval;
            return true;
        }

        private void DispatchNextVehicle()
        {
            // Skips invalid and empty head tickets, but dispatches at most one vehicle per call.
            while (_dispatchQueue.Count > 0)
            {
                var ticket = _dispatchQueue[0];
                if (!ticket.IsValidHandle)
                {
                    Debug.LogError($"Dispatching Invalid ticket: {ticket}", this);
                    _dispatchQueue.RemoveAt(0);
                    continue;
                }

                // The head ticket is marked DOING as soon as it is reached, even when it turns out
                // to have no jobs.
                ticket.state = VehicleDispatchTicketState.DOING;
                if (ticket.jobsQueued == 0)
                {
                    // No more jobs on this ticket. Continue with the next ticket.
                    _dispatchQueue.RemoveAt(0);
                    continue;
                }

                var vehicle = fleet.PullVehicle();
                if (!vehicle)
                {
                    Debug.LogError("No vehicle available for next job.");
                    // The ticket stays at the head with its job still queued, so that job is
                    // retried on a later dispatch.
                    return;
                }

                var job = ticket.DequeueJob();
                vehicle.ExecuteJob(job);
                // Registered so this ticket can find the vehicle again when the fleet reports it
                // returned.
                ticket.RegisterVehicle(vehicle);
                _dispatchedVehicleCountThisMonth++;
                vehicleQueue?.Queue(vehicle, VehicleQueueType.DISPATCH);
                vehicleDispatched?.Invoke(this, ticket, vehicle);
                if (ticket.jobsQueued == 0)
                {
                    // The ticket leaves the dispatch queue with its last job but stays in _tickets
                    // until its vehicles come back.
                    _dispatchQueue.RemoveAt(0);
                }

                return;
            }
        }

        private void OnVehicleReturned(Vehicle vehicle)
        {
            // Runs backwards because retired tickets are removed in place. A ticket is retired
            // only when this vehicle belonged to it and it has no queued jobs and no vehicles
            // still out.
            for (var i = _tickets.Count - 1; i >= 0; i--)
            {
                var ticket = _tickets[i];
                if (!ticket.DeregisterVehicle(vehicle) || ticket.jobsQueued != 0 || ticket.dispatchedVehicles.Count != 0)
                {
                    continue;
                }

                _tickets.RemoveAt(i);
                // Only a DOING ticket becomes DONE and fires ticketHandled; tickets in other
                // states go back to the pool without the event.
                if (ticket.state == VehicleDispatchTicketState.DOING)
                {
                    ticket.state = VehicleDispatchTicketState.DONE;
                    ticketHandled?.Invoke(this, ticket);
                }

                ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.ReturnEntity(ticket);
            }
            // Updated once per returned vehicle, whether or not a ticket was retired.
            vehicleTripsStat?.SetValue(1, true, true);
        }

        private void OnMonthEnd(GameDate gd)
        {
            if (analysis && dispatchCountAnalysisItemDef)
            {
                analysis.LogAnalysisData(dispatchCountAnalysisItemDef, _dispatchedVehicleCountThisMonth);
            }

            // Reset even when nothing was logged.
            _dispatchedVehicleCountThisMonth = 0;
        }

        private void Awake()
        {
            // Falls back to a fleet on the same object; Awake subscribes to the fleet's vehicle
            // returns right below, so a fleet must be present.
            if (!fleet)
            {
                Debug.LogWarning("JITVehicleFleet ref unassigned in " + gameObject.name + ".");
                fleet = GetComponent<JITVehicleFleet>();
            }

            analysis?.InitializeAnalysisItemDefUsage(dispatchCountAnalysisItemDef);

            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
            fleet.onVehicleReturned += OnVehicleReturned;
        }

        protected virtual void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        private void OnDestroy()
        {
            // Queued tickets are canceled first, which cancels their waiting jobs and sends their
            // vehicles home, before the tickets are returned to the pool below.
            for (var i = _dispatchQueue.Count - 1; i >= 0; i--)
            {
                _dispatchQueue[i].Cancel();
            }
            _dispatchQueue.Clear();

            // NOTE: vehicle fleet is using the dispatch tickets for bookkeeping, so we need to clean up the
            // tickets explicitly and not wait for the request objects to be destroyed.
            foreach (var ticket in _tickets)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance?.ReturnEntity(ticket);
            }

            // Uses Unity's destroyed-object check so teardown does not touch a fleet or time
            // manager that is already destroyed.
            if (fleet)
            {
                fleet.onVehicleReturned -= OnVehicleReturned;
            }

            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }

        public void CustomUpdate()
        {
            if (!_ready)
            {
                return;
            }

            // The timer is advanced first, so an interval is used up even when the vehicle queue
            // is full and nothing is dispatched.
            if (UpdateDispatchTimer(Time.deltaTime) && !IsVehicleQueueFull())
            {
                DispatchNextVehicle();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsVehicleQueueFull()
        {
            // A missing VehicleQueue component counts as not full.
            return vehicleQueue?.IsQueueFull() ?? false;
        }

        [ContextMenu("Initialize Fleet")]
        public void InitializeFleet()
        {
            // Editor context-menu helper that assigns the fleet from the same object.
            fleet = GetComponent<JITVehicleFleet>();
        }
    }
}
