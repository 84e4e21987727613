using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// A simple typed multicast delegate system.
    /// </summary>
    public class EventDispatcher : ManagerBehaviour<EventDispatcher>
    {
        /// <summary>
        /// Handlers are keyed first by the exact event type, then by receiver, which allows one
        /// handler per receiver per event type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<object, Delegate>> _handlersByReceiverByEventType
            = new Dictionary<Type, Dictionary<object, Delegate>>();

        /// <summary>
        /// Invokes a handler with the given event for each receiver registered with this event type.
        /// </summary>
        public void DispatchEvent<TEvent>(TEvent e)
        {
            // The lookup uses the compile-time TEvent. Dispatching a value typed as a base class
            // does not reach handlers registered for the derived type.
            if(!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
            {
                return;
            }

            // This enumerates the live dictionary, so adding or removing receivers of this type
            // from inside a handler throws InvalidOperationException.
            foreach(var receiver in handlersByReceiver.Values)
            {
                ((Action<TEvent>)receiver)(e);
            }
        }

        /// <summary>
        /// Adds a new event receiver with the given handling function.
        /// </summary>
        public void AddReceiver<TEvent>(object receiver, Action<TEvent> handler)
        {
            var eventType = typeof(TEvent);
            if(!_handlersByReceiverByEventType.TryGetValue(eventType, out var handlersByReceiver))
            {
                handlersByReceiver = new Dictionary<object, Delegate>();
                _handlersByReceiverByEventType[eventType] = handlersByReceiver;
            }

            // Adding the same receiver again replaces its previous handler.
            handlersByReceiver[receiver] = handler;
        }

        /// <summary>
        /// Removes the given receiver from the given event type.
        /// </summary>
        public void RemoveReceiver<TEvent>(object receiver)
        {
            if(!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
            {
                return;
            }

            // Removing an unknown receiver does nothing.
            handlersByReceiver.Remove(receiver);
        }

        public void Clear<TEvent>()
        {
            if(!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
            {
                return;
            }

            // The type entry is kept and only its receivers are emptied.
            handlersByReceiver.Clear();
        }

        public void Clear()
        {
            // Every type entry is kept but left with no receivers.
            foreach(var handlersByReceiver in _handlersByReceiverByEventType.Values)
            {
                handlersByReceiver.Clear();
            }
        }
    }
}
