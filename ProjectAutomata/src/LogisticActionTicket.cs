/*
 * Tracks one batch of a product moving through the logistic network as a queue of delivery actions
 * that are run one at a time. Initialize or AddDelivery queue actions and add up their amounts,
 * and StartTicket begins the first one. Each transport request that the origin user returns is
 * hooked, so that finishing its deliveries starts the next action and a failed request ends the
 * ticket. The ticket raises onCompleted when the queue runs out or a request fails, and it passes
 * on dispatch payments. LogisticActionTicketHandle is a struct that refers to a ticket by id,
 * looks it up through LogisticTicketManager, and forwards calls and event subscriptions to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameSpecialSerialized]
    public class LogisticActionTicket
    {
        [Serializable]
        public enum TicketActionType
        {
            PICKUP_ENDPOINT,
            DELIVER_NETWORK,
            DELIVER_ENDPOINT
        }

        /// <summary>
        /// One queued step. user is the origin that ships the product, destination is the receiving
        /// building's logistics, and type chooses between network and endpoint delivery.
        /// </summary>
        [SavegameSpecialSerialized]
        public struct LogisticAction
        {
            [SavegameSerialized]
            public TicketActionType type;
            [SavegameSerialized]
            public LogisticNetworkUser user;
            [SavegameSerialized]
            public BuildingLogistics destination;
            [SavegameSerialized]
            public int pickedUpAmount;
        }

        /// <summary>
        /// Total units across the queued actions. StartNextDelivery lowers it to what the current
        /// origin holds, and every later action then ships at most that lowered amount.
        /// </summary>
        [SavegameSerialized]
        private int _amount;
        [SavegameSerialized]
        private ProductDefinition _product;
        [SavegameSerialized]
        private List<LogisticAction> _deliveryActions = new List<LogisticAction>();
        [Obsolete("Pickups are no longer needed with new shared depot storage.")]
        private List<LogisticAction> _pickupActions = new List<LogisticAction>();

        /// <summary>
        /// Handle of the transport request in flight, or INVALID between actions. It is saved with
        /// the game, but the delegate fields and subscriptions are not, which is why
        /// AfterSavegameLoad hooks the handlers again.
        /// </summary>
        [SavegameSerialized]
        private TransportRequestHandle _currentDelivery = TransportRequestHandle.INVALID;
        [Obsolete("Pickups are no longer needed with new shared depot storage.")]
        private List<TransportRequestHandle> _currentPickups = new List<TransportRequestHandle>();
        

        /// <summary>
        /// Created once in the constructor and reused for every subscribe and unsubscribe, so no
        /// new delegate is allocated for each delivery.
        /// </summary>
        private Action<TransportRequestHandle> _onCurrentDeliveryDeliveriesCompletedDelegate;
        private Action<TransportRequestHandle> _onCurrentDeliveryCompletedDelegate;
        private Action<TransportRequestHandle, Vehicle, float> _onPaidForDispatch;

        public int amount => _amount;
        public ProductDefinition product => _product;

        public event Action<LogisticActionTicketHandle, Vehicle, float> paidForDispatch;
        public event Action<LogisticActionTicketHandle> onCompleted;

        public LogisticActionTicket()
        {
            _onCurrentDeliveryDeliveriesCompletedDelegate = OnCurrentDeliveryDeliveriesCompleted;
            _onCurrentDeliveryCompletedDelegate = OnCurrentDeliveryCompleted;
            _onPaidForDispatch = OnPaidForDispatch;
        }

        /// <summary>
        /// Gets this ticket's handle from LogisticTicketManager, so listeners receive the handle
        /// rather than the ticket object.
        /// </summary>
        public void Complete()
        {
            onCompleted?.Invoke(LogisticTicketManager
                .instance.GetHandle(this));
        }
        
        /// <summary>
        /// Resets the ticket for reuse by dropping the amount, product, queue and outside
        /// listeners.
        /// </summary>
        public void Clear()
        {
            _amount = 0;
            _product = null;
            _deliveryActions.Clear();
            paidForDispatch = null;
            onCompleted = null;
            
            // The handle is copied first because CleanUpCurrentDelivery unhooks this ticket's
            // delegates and sets the field to INVALID. Cancelling afterwards through the copy
            // means the ticket's completion handlers do not react to the cancellation.
            TransportRequestHandle delivery = _currentDelivery;
            CleanUpCurrentDelivery();
            if (delivery.IsValidHandle)
            {
                delivery
                    .origin
                    .transport
                    .CancelRequest(delivery);
            }
        }

        /// <summary>
        /// Only a ticket without a product can be initialized; a second call logs an error and
        /// queues nothing. The product comes from the first action, and later AddDelivery calls do
        /// not compare their product with it.
        /// </summary>
        public void Initialize(LogisticRequestAction action)
        {
            if (product)
            {
                Debug.LogError("Product already set when initializing a logistic ticket.");
                return;
            }
            
            AddDelivery(action);
            _product = action.product;
        }
        
        /// <summary>
        /// Zero or negative amounts are rejected. Every action queued here is DELIVER_NETWORK,
        /// going from the action's origin user to the destination user's logistics.
        /// </summary>
        public void AddDelivery(LogisticRequestAction action)
        {
            if (action.amount <= 0)
            {
                Debug.LogError("Attempting to add delivery with amount <= 0.");
                return;
            }
            
            _deliveryActions.Add(new LogisticAction(){
                type = TicketActionType.DELIVER_NETWORK,
                user = action.originUser,
                destination = action.destinationUser.logistics
            });
            
            // Amounts add up: actions of 10 and 15 give an amount of 25.
            _amount += action.amount;
        }

        /// <summary>
        /// With nothing to ship, the ticket completes at once without creating any transport
        /// request.
        /// </summary>
        public void StartTicket()
        {
            if (amount > 0)
            {
                StartNextDelivery();
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Actions are taken from the front of the queue, in the order they were added.
        /// </summary>
        private void StartNextDelivery()
        {
            // The previous request is unhooked before it is replaced, so its later events no
            // longer reach this ticket.
            CleanUpCurrentDelivery();
            
            if (_deliveryActions.Count == 0)
            {
                Complete();
                return;
            }
                
            LogisticAction delivery = _deliveryActions[0];
            _deliveryActions.RemoveAt(0);

            // An action whose origin or destination has been destroyed is skipped by recursing to
            // the next one. Once the queue is empty, the ticket completes.
            if (!delivery.destination || !delivery.user)
            {
                StartNextDelivery();
                return;
            }
                
            // The amount is limited to the origin's stock: an amount of 30 with 12 units stored
            // sends 12, and the ticket's amount stays at 12 for any later action.
            _amount = Mathf.Min(amount, delivery.user.storage.Count(product));

            _currentDelivery = delivery.type == TicketActionType.DELIVER_NETWORK
                ? delivery.user.DeliverToNetwork(delivery.destination, product, _amount)
                : delivery.user.DeliverToEndpoint(delivery.destination, product, _amount);
            _currentDelivery.paidForDispatch += _onPaidForDispatch;
            _currentDelivery.deliveriesCompleted += _onCurrentDeliveryDeliveriesCompletedDelegate;
            _currentDelivery.completed += _onCurrentDeliveryCompletedDelegate;
        }
        
        /// <summary>
        /// Runs when the current request's deliveries finish, and moves the ticket on to its next
        /// action or to completion.
        /// </summary>
        private void OnCurrentDeliveryDeliveriesCompleted(TransportRequestHandle request)
        {
            StartNextDelivery();
        }
        
        /// <summary>
        /// Events from a request that is no longer current are ignored. Only a FAILED status ends
        /// the ticket here; other outcomes move forward through the deliveries-completed handler.
        /// </summary>
        private void OnCurrentDeliveryCompleted(TransportRequestHandle request)
        {
            if (!_currentDelivery.Equals(request))
                return;

            if (request.status == TransportRequestStatus.FAILED)
            {
                CleanUpCurrentDelivery();
                Complete();
            }
        }
        
        /// <summary>
        /// Does nothing when no request is held, so it can be called before every new action.
        /// </summary>
        private void CleanUpCurrentDelivery()
        {
            if (!_currentDelivery.IsValidHandle)
                return;
            
            _currentDelivery.completed -= _onCurrentDeliveryCompletedDelegate;
            _currentDelivery.deliveriesCompleted -= _onCurrentDeliveryDeliveriesCompletedDelegate;
            _currentDelivery.paidForDispatch -= _onPaidForDispatch;
            _currentDelivery = TransportRequestHandle.INVALID;
        }


        /// <summary>
        /// Raises the transport payment again, with this ticket's handle in place of the transport
        /// request.
        /// </summary>
        private void OnPaidForDispatch(TransportRequestHandle request, Vehicle vehicle, float paidAmount)
        {
            paidForDispatch?.Invoke(LogisticTicketManager
                .instance.GetHandle(this), vehicle, paidAmount);
        }
        
        /// <summary>
        /// Event subscriptions are not saved, so a loaded ticket with a request still in flight
        /// hooks its completion handlers again.
        /// </summary>
        public void AfterSavegameLoad()
        {
            if (!_currentDelivery.IsValidHandle)
                return;
            
            _currentDelivery.deliveriesCompleted += _onCurrentDeliveryDeliveriesCompletedDelegate;
            _currentDelivery.completed += _onCurrentDeliveryCompletedDelegate;
        }
    }

    /// <summary>
    /// Value reference to a pooled ticket, identified by its id; equality and hashing use only the
    /// id.
    /// </summary>
    [SavegameSpecialSerialized]
    public struct LogisticActionTicketHandle : IEquatable<LogisticActionTicketHandle>
    {
        public static LogisticActionTicketHandle INVALID = new LogisticActionTicketHandle(SequentialPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>.INVALID_ID);

        [SavegameSerialized]
        private ulong _id;
        
        /// <summary>
        /// Filled from LogisticTicketManager on first use. Because the handle is a struct, each
        /// copy keeps its own cache.
        /// </summary>
        private LogisticActionTicket _cache;

        private LogisticActionTicket _ticket
        {
            get
            {
                if (_cache == null)
                    _cache = LogisticTicketManager.instance.GetEntity(this);
                return _cache;
            }
        }
            
        public ulong ticketId => _id;
        /// <summary>
        /// Asks the manager on every call instead of relying on the cache, so the result shows
        /// whether the id is still registered.
        /// </summary>
        public bool isValidHandle => LogisticTicketManager.instance.HasEntity(this);
        
        public int amount => _ticket.amount;
        public ProductDefinition product => _ticket.product;
        
        public event Action<LogisticActionTicketHandle, Vehicle, float> paidForDispatch
        {
            add
            {
                _ticket.paidForDispatch += value;
            }
            remove
            {
                _ticket.paidForDispatch -= value;
            }
        }
        
        public event Action<LogisticActionTicketHandle> onCompleted
        {
            add
            {
                _ticket.onCompleted += value;
            }
            remove
            {
                _ticket.onCompleted -= value;
            }
        }

        public LogisticActionTicketHandle (ulong id)
        {
            _id = id;
            _cache = null;
        }
        public LogisticActionTicketHandle (ulong id, LogisticActionTicket ticket)
        {
            _id = id;
            _cache = ticket;
        }

        public void AddDelivery(LogisticRequestAction pickup)
        {
            _ticket.AddDelivery(pickup);
        }

        public void Complete()
        {
            _ticket.Complete();
        }

        public void Initialize(LogisticRequestAction action)
        {
            _ticket.Initialize(action);
        }

        public void StartTicket()
        {
            _ticket.StartTicket();
        }

        public override int GetHashCode()
        {
            // Folds the 64-bit id into an int: id 2147483650 hashes to 3.
            return (int) (_id % int.MaxValue);
        }
        public bool Equals(LogisticActionTicketHandle other)
        {
            return other._id == _id;
        }
    }
}
