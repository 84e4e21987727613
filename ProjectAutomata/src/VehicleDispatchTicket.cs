/*
 * Keeps, for one request to a vehicle dispatcher, the jobs still queued, the jobs already handed
 * to vehicles and the vehicles sent out, and raises deliveriesCompleted once every enqueued
 * delivery has dropped off. EnqueueJob adds jobs and DequeueJob takes them first in first out,
 * hooking the shared task-completed handler; completed dropoff tasks count the delivery counter
 * down. Tickets are pooled: Clear resets one for reuse, and AfterSavegameLoad rebuilds the unsaved
 * ongoing-job list from the vehicles' active jobs.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class VehicleDispatchTicket
    {
        [SavegameSerialized]
        private List<Vehicle> _dispatchedVehicles = new List<Vehicle>();

        [SavegameSerialized]
        private List<Job> _jobs = new List<Job>();

        /// <summary>
        /// Not saved; rebuilt in AfterSavegameLoad.
        /// </summary>
        private List<Job> _ongoingJobs = new List<Job>();

        [SavegameSerialized]
        private VehicleDispatchTicketState _state;

        [SavegameSerialized]
        private VehicleDispatcher _dispatcher;

        /// <summary>
        /// Incremented once per enqueued job and decremented per completed DropoffTask. Example:
        /// with 3 jobs enqueued, the third dropoff takes it to 0 and fires the event.
        /// </summary>
        [SavegameSerialized]
        private int _deliveryCount;

        /// <summary>
        /// A single delegate instance reused for every subscribe and unsubscribe, so hooking jobs
        /// creates no new delegate each time.
        /// </summary>
        private Action<Job, Task> _onTaskCompletedDelegate;

        public VehicleDispatchTicketState state
        {
            set
            {
                _state = value;
            }
            get
            {
                return _state;
            }
        }

        public VehicleDispatcher dispatcher => _dispatcher;

        public List<Vehicle> dispatchedVehicles => _dispatchedVehicles;

        public int jobsQueued => _jobs.Count;

        public bool hasDeliveries => _deliveryCount > 0;

        public event Action<VehicleDispatchTicketHandle> deliveriesCompleted;

        public VehicleDispatchTicket()
        {
            _onTaskCompletedDelegate = OnTaskCompleted;
        }

        public void InitializeTicket(VehicleDispatcher dispatcher)
        {
            _state = VehicleDispatchTicketState.NEW;
            _dispatcher = dispatcher;
        }

        public void Clear()
        {
            _state = VehicleDispatchTicketState.INVALID;
            _dispatcher = null;
            _dispatchedVehicles.Clear();
            _jobs.Clear();
            _ongoingJobs.Clear();
            _deliveryCount = 0;
            // Drops all subscribers so a reused ticket does not notify the previous owner's
            // listeners.
            deliveriesCompleted = null;
        }

        public void EnqueueJob(Job job)
        {
            _deliveryCount++;
            _jobs.Add(job);
        }

        public Job DequeueJob()
        {
            if (_jobs.Count == 0)
            {
                return null;
            }

            var job = _jobs[0];
            _jobs.RemoveAt(0);

            job.taskCompleted += _onTaskCompletedDelegate;
            _ongoingJobs.Add(job);
            return job;
        }

        private void OnTaskCompleted(Job job, Task task)
        {
            // An empty task list marks the job as finished, so it is unhooked and no longer
            // tracked.
            if (job.tasks.Count == 0)
            {
                job.taskCompleted -= _onTaskCompletedDelegate;
                _ongoingJobs.Remove(job);
            }

            if (task is DropoffTask)
            {
                if (--_deliveryCount == 0)
                {
                    // Passes the handle that the pooled manager holds for this ticket, not the
                    // ticket itself.
                    deliveriesCompleted?.Invoke(ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance.GetHandle(this));
                }
            }
        }

        public void RegisterVehicle(Vehicle vehicle)
        {
            _dispatchedVehicles.Add(vehicle);
        }

        public bool DeregisterVehicle(Vehicle vehicle)
        {
            return _dispatchedVehicles.Remove(vehicle);
        }

        public void Cancel()
        {
            _state = VehicleDispatchTicketState.CANCELED;
            // Queued jobs are canceled outright, while jobs already on vehicles are only unhooked,
            // so no further completions reach this ticket.
            foreach (Job queuedJob in _jobs)
            {
                queuedJob.CancelJob();
            }
            _jobs.Clear();
            foreach (Job ongoingJob in _ongoingJobs)
            {
                ongoingJob.taskCompleted -= _onTaskCompletedDelegate;
            }
            _ongoingJobs.Clear();
            foreach (Vehicle vehicle in _dispatchedVehicles)
            {
                // Vehicles already heading home are left alone; null entries are skipped by the
                // null-conditional calls.
                if (vehicle?.IsGoingHome() != true)
                {
                    vehicle?.ExecuteJob(new GoHomeJob());
                }
            }
        }

        public void AfterSavegameLoad()
        {
            // Runs backwards so RemoveAt of a destroyed vehicle does not skip the next entry; each
            // surviving vehicle's active job is hooked again as an ongoing job of this ticket.
            for (var i = _dispatchedVehicles.Count - 1; i >= 0; i--)
            {
                var vehicle = _dispatchedVehicles[i];
                if (vehicle)
                {
                    var job = vehicle.activeJob;
                    if (job != null)
                    {
                        job.taskCompleted += _onTaskCompletedDelegate;
                        _ongoingJobs.Add(job);
                    }
                }
                else
                {
                    _dispatchedVehicles.RemoveAt(i);
                }
            }
        }
    }
}
