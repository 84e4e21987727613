/*
 * A request records how much of one product an endpoint wants and follows the tickets moving that
 * product toward it. The amount still needed is worked out on every read: the target minus the
 * endpoint's stored count (or, for INFINITE, the endpoint's free space), minus the summed amounts
 * of live tickets. Tickets given to AddTicket are watched until they complete, then removed and
 * returned to the ticket manager, while their dispatch payments feed an expenses tracker that
 * rolls over at each month end. Allowed graphs are saved by asset name and narrowed to the
 * endpoint's connected graphs to give possibleGraphs; Clear resets every field so the object can
 * be reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// A pooled, saveable request for an amount of one product at an endpoint; INFINITE means keep
    /// the endpoint full.
    /// </summary>
    [SavegameEntityObject]
    public class LogisticRequest : MonoBehaviour
    {
        /// <summary>
        /// Matched by exact equality in infinite, so any other large amount is treated as a finite
        /// target.
        /// </summary>
        public static int INFINITE = int.MaxValue;

        [SavegameSpecialSerialized]
        public class BuildingSavegameHashSet : SavegameHashSet<Building>
        {
            public override void SerializeElement(BinaryWriter writer, Building element)
            {
                // Graphs are saved by asset name and unknown names are dropped on load.
                writer.Write(element.name);
            }

            public override bool DeserializeElement(BinaryReader reader, out Building building)
            {
                return GameData.instance.TryGetAsset(reader.ReadString(), out building);
            }
        }
        
        /// <summary>
        /// Set to an empty array in Create, matching its parameterless signature.
        /// </summary>
        [SavegameConstructorParams]
        private object[] _constructorParams;
        
        [SavegameSerialized]
        private LogisticNetworkEndpoint _endpoint;

        [SavegameSerialized]
        private ProductDefinition _product;
        [SavegameSerialized]
        private int _amount;

        [SavegameSerialized]
        private int _priority;
        
        [SavegameSerialized]
        private BuildingSavegameHashSet _allowedGraphs = new BuildingSavegameHashSet();
        /// <summary>
        /// Not saved; rebuilt by UpdateGraphs, which AfterSavegameLoad calls.
        /// </summary>
        private HashSet<Building> _possibleGraphs = new HashSet<Building>();
        
        [SavegameSerialized]
        private bool _active;
        [SavegameSerialized]
        private bool _useFullVehicles;

        [SavegameSerialized]
        private LogisticRequestExpensesTracker _expenses = new LogisticRequestExpensesTracker();
            
        [SavegameSerialized]
        private List<LogisticActionTicketHandle> _tickets = new List<LogisticActionTicketHandle>();

        [SavegameSerialized]
        private string _nameOverride;

        public LogisticNetworkEndpoint endpoint => _endpoint;
        
        /// <summary>
        /// Reads through _endpoint with no null check, so it needs an endpoint and cannot be read
        /// after Clear; endpointStorage below yields null instead.
        /// </summary>
        public IActor actor => _endpoint.building.buildingOwner;

        public IProductStorage endpointStorage => endpoint?.storage;

        public ProductDefinition product
        {
            get => _product;
            set
            {
                // Assigning the same product does nothing, so a request switched off through
                // active stays off and no event fires.
                if (product != value)
                {
                    _product = value;
                    // Setting a product switches the request on and clearing it switches it off;
                    // the event lets the agent remap it.
                    _active = product;
                    onProductChanged?.Invoke(this);
                }
            }
        }

        public int requestedAmount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
            }
        }
        
        public bool infinite => _amount == INFINITE;
        
        public int remainingAmountWithoutDeliveries
        {
            get
            {
                // The target then follows the endpoint's capacity instead of a fixed count.
                if (infinite)
                    return endpointStorage.FreeSpace(product, false, true, null);
                    
                // Can be negative when the endpoint already holds more than asked.
                int itemDifference = _amount - endpointStorage.Count(product);
                return itemDifference;
            }
        }
        public int remainingAmount
        {
            get 
            {
                // Deliveries in flight are subtracted, e.g. 20 asked, 5 stored, 12 on tickets
                // gives 3; the floor of zero makes fulfilledOrWillBeSoon true once enough is on
                // the way.
                int res = remainingAmountWithoutDeliveries - amountBeingMoved;
                return Mathf.Max(res, 0);
            }
        }

        public int amountBeingMoved
        {
            get
            {
                int amount = 0;
                // Each handle looks its ticket up from the ticket manager, so every handle in the
                // list must still be live; a ticket that clamps its amount to the sender's stock
                // lowers this sum and raises remainingAmount again.
                foreach (LogisticActionTicketHandle ticket in _tickets)
                {
                    amount += ticket.amount;
                }

                return amount;
            }
        }
        
        /// <summary>
        /// Ignores deliveries in flight: 20 asked with 8 stored and 12 on tickets is not fulfilled,
        /// though fulfilledOrWillBeSoon is already true.
        /// </summary>
        public bool fulfilled => remainingAmountWithoutDeliveries <= 0;
        
        public bool fulfilledOrWillBeSoon => remainingAmount == 0;

        public int priority
        {
            get => _priority;
            // Negative values are stored as 0, e.g. -3 becomes 0, so two requests can end up
            // sharing priority 0.
            set => _priority = Mathf.Max(0, value);
        }
        
        public bool active
        {
            get => _active;
            // Cannot be switched on without a product.
            set => _active = product && value;
        }
        
        public bool useFullVehicles
        {
            get => _useFullVehicles;
            set => _useFullVehicles = value;
        }
        
        /// <summary>
        /// The live set inside the saveable wrapper; editing it directly does not refresh
        /// possibleGraphs until AllowGraph, DisallowGraph or UpdateGraphs runs.
        /// </summary>
        public HashSet<Building> allowedGraphs => _allowedGraphs.hashSet;
        public HashSet<Building> possibleGraphs => _possibleGraphs;
        public LogisticRequestExpensesTracker expenses => _expenses;

        public string nameOverride { get=>_nameOverride; set=>_nameOverride = value; }
        
        public string requestName => LogisticRequestManager.networkLocalization
            .GetRequestName(this);

        public event Action<LogisticRequest> onProductChanged;

        [SavegameEntityConstructor]
        public static LogisticRequest Create()
        {
            // Every request is a component on the manager's one shared entities object rather than
            // on its own GameObject.
            LogisticRequest obj = LogisticRequestManager.instance
                .entitiesGameObject.AddComponent<LogisticRequest>();
            obj._constructorParams = new object[0];
            return obj;
        }
        
        /// <summary>
        /// Fields are written directly, so the priority is not clamped, no onProductChanged fires,
        /// and possibleGraphs stays empty until AllowGraph or UpdateGraphs runs; allowed graphs are
        /// added to the set without clearing it.
        /// </summary>
        public void Initialize(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount, int priority, List<Building> allowedGraphs = null)
        {
            _endpoint = endpoint;
            _product = product;
            _amount = amount;
            _priority = priority;
            _active = product;
            _useFullVehicles = true;
            
            if (allowedGraphs != null)
            {
                foreach (Building allowed in allowedGraphs)
                {
                    _allowedGraphs.Add(allowed);
                }
            }
        }

        public void Cancel()
        {
            // Hands the request to its endpoint; nothing happens when the endpoint is null.
            _endpoint?.CancelRequest(this);
        }

        /// <summary>
        /// The request owns the ticket from here and returns it to the pool when it completes.
        /// </summary>
        public void AddTicket(LogisticActionTicketHandle ticket)
        {
            // Both events are reached through the handle, so dispatch payments reach the expenses
            // tracker and completion reaches TicketCompleted.
            ticket.paidForDispatch += OnPaidForDispatch;
            ticket.onCompleted += TicketCompleted;
            _tickets.Add(ticket);
        }

        private void OnPaidForDispatch(LogisticActionTicketHandle ticket, Vehicle vehicle, float paidAmount)
        {
            // Log it for displaying internals
            _expenses.LogDispatchCost(vehicle, paidAmount);
        }

        private void TicketCompleted(LogisticActionTicketHandle ticket)
        {
            // The handle leaves the list before it is returned, so a pooled ticket no longer
            // counts in amountBeingMoved.
            ticket.onCompleted -= TicketCompleted;
            ticket.paidForDispatch -= OnPaidForDispatch;
            _tickets.Remove(ticket);
            
            LogisticTicketManager.instance.ReturnEntity(ticket);
        }

        public void DisallowGraph(Building prefab)
        {
            _allowedGraphs.Remove(prefab);
            UpdateGraphs();
        }
        
        public void AllowGraph(Building prefab)
        {
            _allowedGraphs.Add(prefab);
            UpdateGraphs();
        }

        /// <summary>
        /// Allowed graphs limited to those the endpoint is connected to; call again when those
        /// connections change.
        /// </summary>
        public void UpdateGraphs()
        {
            // Rebuilt from scratch each call; reads _endpoint, so it needs one to be set.
            _possibleGraphs.Clear();
            foreach (Building graph in _allowedGraphs)
            {
                if (!_endpoint.connectedGraphs.Contains(graph))
                {
                    continue;
                }
                
                _possibleGraphs.Add(graph);
            }
        }
        
        public void Clear()
        {
            // The null-conditional manager lets this run when the ticket manager is already gone.
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                ticket.onCompleted -= TicketCompleted;
                ticket.paidForDispatch -= OnPaidForDispatch;
                LogisticTicketManager.instance?.ReturnEntity(ticket);
            }
            
            _tickets.Clear();
            _allowedGraphs.Clear();
            _endpoint = null;
            _expenses.Clear();
            _priority = 0;
            _product = null;
            _allowedGraphs?.Clear();
            _possibleGraphs?.Clear();
            _active = false;
            
            // Removing a handler that is not attached does nothing, so Clear followed by OnDisable
            // is harmless.
            ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
        }
        
        private void OnEnable()
        {
            // Paired with OnDisable so repeated enabling never attaches the month-end handler
            // twice.
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }
        
        private void OnDisable()
        {
            ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
        }

        private void OnMonthEnd(GameDate gd)
        {
            _expenses.OnMonthEnd(gd);
        }
        
        private void OnDestroy()
        {
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                // Returns tickets without unsubscribing, since the request itself is going away.
                LogisticTicketManager.instance?.ReturnEntity(ticket);
            }
            
            _tickets.Clear();
        }

        /// <summary>
        /// Ticket events are not saved, so completion is re-attached; dispatch costs are not, so
        /// they are not tracked for tickets loaded from a save.
        /// </summary>
        public void AfterSavegameLoad()
        {
            // Loaded requests enter the manager here, and UpdateGraphs rebuilds possibleGraphs,
            // which is not saved.
            LogisticRequestManager.instance.RegisterEntity(this);
            UpdateGraphs();
            
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                ticket.onCompleted += TicketCompleted;
            }
        }
    }
}
