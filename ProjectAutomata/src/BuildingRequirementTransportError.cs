/*
 * Turns transport errors reported by ITransportErrorProvider components on the same GameObject
 * into building notifications. The requirement holds while no provider reports errors, and
 * GetNotifications gathers every provider's errors into one reused list and emits one notification
 * per error context.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    public class BuildingRequirementTransportError : BuildingRequirementBase
    {
        private List<TransportError> _errors;
        private List<ITransportErrorProvider> _providers;
        private Dictionary<object, Notification> _contextToNofication = new Dictionary<object, Notification>();
        private Building _buildingCache;

        public override bool IsRequirementMet()
        {
            return !_providers.Any(x => x.hasErrors);
        }

        public override void GetNotifications(ICollection<Notification> notifications)
        { 
            _errors.Clear();
            foreach (var provider in _providers)
            {
                provider.GetTransportErrors(_errors);
            }

            foreach (var error in _errors)
            {
                if (error.context is null)
                {
                    continue;
                }

                Notification notification;
                // Keeps one Notification per context object and reuses it on later calls, so the
                // same context keeps the same notification; errors without a context were skipped
                // above.
                if (!_contextToNofication.TryGetValue(error.context, out notification))
                {
                    notification = new Notification() { target = _buildingCache };
                    _contextToNofication[error.context] = notification;
                }

                // Specification and context are set on every call, since a reused notification may
                // still carry an older error type.
                notification.specification = error.type.notification;
                notification.context = error.context;
                notifications.Add(notification);
            }
        }

        private void Awake()
        {
            _errors = new List<TransportError>();
            _providers = new List<ITransportErrorProvider>();
            _buildingCache = GetComponent<Building>();
            // Providers are collected only here, so a provider added after Awake is not seen.
            GetComponents<ITransportErrorProvider>(_providers);
        }
    }
}
