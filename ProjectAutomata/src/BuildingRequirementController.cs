/*
 * Collects one building's requirement components and, once the building is built or the world is
 * ready, re-evaluates them every check interval. A failing requirement that causes deactivation
 * clears the RequirementsMet flag at once, but its notifications reach NotificationManager only
 * after REQUIREMENT_FAIL_COUNT consecutive failed checks. Posted notifications live in
 * _displayedNotifications, which drives the alert icon; they are withdrawn when requirements
 * recover, when notifications are disabled or when the object is destroyed. A module's controller
 * also inherits notification enablement from its module owner's controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class BuildingRequirementController : MonoBehaviour, ICustomUpdateble, IBuildingBuiltCallbackReceiver, ILateWorldReadyListener {
        /// <summary>
        /// Consecutive failed checks before notifications appear: failures on checks 1–4 stay
        /// silent and the fifth posts them. A met check resets the count to zero.
        /// </summary>
        private const int REQUIREMENT_FAIL_COUNT = 5;

        public RandomAwait checkInterval = new RandomAwait {
            intervalMin = 3f,
            intervalMax = 5f
        };

        [FormerlySerializedAs("_alertIconPrefab")]
        public BuildingRequirementAlertIcon alertIconPrefab;

        [SavegameSerialized]
        private bool _notificationsEnabledLocally = true;
        private Building _building;
        private BuildingRequirementAlertIcon _alertIcon;
        private Module _module;
        private bool _worldReady;
        /// <summary>
        /// Controller of the module owner, found lazily in CustomUpdate; it stays null for
        /// buildings without a Module.
        /// </summary>
        private BuildingRequirementController _ownerRequirementController;
        private readonly List<BuildingRequirementBase> _requirements = new List<BuildingRequirementBase>();
        /// <summary>
        /// Notifications this controller has posted to NotificationManager and must remove again.
        /// </summary>
        private readonly HashSet<Notification> _displayedNotifications = new HashSet<Notification>();
        /// <summary>
        /// Consecutive failed checks per requirement, reset to zero when the requirement passes.
        /// </summary>
        private Dictionary<BuildingRequirementBase, int> requirementNotMetCounter = new Dictionary<BuildingRequirementBase, int>();

        public IEnumerable<Notification> notifications => _displayedNotifications;
        public int notificationCount => _displayedNotifications.Count;

        /// <summary>
        /// Evaluates every registered requirement now; true when the list is empty.
        /// </summary>
        public bool allRequirementsMet {
            get {
                foreach (var req in _requirements) {
                    if (!req.IsRequirementMet()) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Notifications show only if they are enabled locally and the building is user-enabled.
        /// When an owner controller exists, its notificationsEnabled must also be true, recursively
        /// up the chain.
        /// </summary>
        public bool notificationsEnabled {
            get {
                bool result = _notificationsEnabledLocally;
                result &= _building.IsStateFlagSet(BuildingStateFlags.UserEnabled);

                if (_ownerRequirementController) {
                    result &= _ownerRequirementController.notificationsEnabled;
                }

                return result;
            }
            set {
                _notificationsEnabledLocally = value;
            }
        }

        public void AddRequirement(BuildingRequirementBase req) {
            _requirements.Add(req);
        }

        public void RemoveRequirement(BuildingRequirementBase req) {
            _requirements.Remove(req);
        }

        void Awake() {
            InitializeAlertIcon();
            _notificationsEnabledLocally = true;

            _module = GetComponent<Module>();
            _building = GetComponent<Building>();
        }

        private void OnEnable() {
            CustomUpdateManager.instance.Register(this);
        }

        /// <summary>
        /// Withdraws posted notifications and the alert icon; the manager checks skip this cleanup
        /// when a manager instance is missing.
        /// </summary>
        private void OnDestroy() {
            if (NotificationManager.instance) {
                foreach (var notification in _displayedNotifications) {
                    NotificationManager.instance.RemoveNotification(notification);
                }
            }

            if (_alertIcon && ObjectIconManager.instance) {
                ObjectIconManager.instance.DestroyIcon(_alertIcon, alertIconPrefab);
                _alertIcon = null;
            }
        }

        public void CustomUpdate() {
            // Nothing is checked until OnBuilt or OnLateWorldBecameReady sets _worldReady.
            if (!_worldReady) {
                return;
            }

            if (!checkInterval.Tick(Time.unscaledDeltaTime)) {
                return;
            }

            // The module owner lookup is retried on each check until a controller is found.
            if (!_ownerRequirementController && _module) {
                ModuleOwner owner = _module.moduleOwner;
                if (owner) {
                    _ownerRequirementController = owner.GetComponent<BuildingRequirementController>();
                }
            }

            Check();
        }

        private void InitializeAlertIcon() {
            _alertIcon = ObjectIconManager.instance.CreateAndRegisterIcon<BuildingRequirementAlertIcon>(alertIconPrefab, gameObject, "Buildings");
            _alertIcon.ToggleVisibility(false, true);
        }

        public void Check() {
            // The icon is refreshed before CheckRequirements, so it reflects the notifications
            // from the previous check.
            if (_building.buildingOwner == Player.activeActor) {
                UpdateAlertIcon();
            }

            CheckRequirements();
        }

        private void CheckRequirements() {
            var notMetRequirements = ListPool<BuildingRequirementBase>.Get();

            foreach (var req in _requirements) {
                if (!req.IsRequirementMet()) {
                    // Increments the consecutive-failure count, starting from 0 for a requirement
                    // not seen before.
                    requirementNotMetCounter[req] = Utils.GetSafe((IDictionary<BuildingRequirementBase, int>)requirementNotMetCounter, req, 0) + 1;
                    notMetRequirements.Add(req);
                } else {
                    requirementNotMetCounter[req] = 0;
                }
            }

            // Check if we need to deactivate the building due to unmet requirements
            bool causesDeactivation = false;
            // Deactivation considers every unmet requirement immediately, not only those past the
            // failure threshold.
            foreach (var req in notMetRequirements) {
                if (req.causesBuildingDeactivation) {
                    causesDeactivation = true;
                    break;
                }
            }
            // The flag is true when nothing unmet causes deactivation, including when all
            // requirements pass.
            _building.SetStateFlag(BuildingStateFlags.RequirementsMet, !causesDeactivation);

            // Remove requirements that don't have enough failures
            for (int i = notMetRequirements.Count - 1; i >= 0; i--) {
                // Iterating backwards keeps RemoveAt from shifting unvisited entries; what remains
                // are requirements with at least REQUIREMENT_FAIL_COUNT consecutive failures.
                var req = notMetRequirements[i];
                if (Utils.GetSafe((IDictionary<BuildingRequirementBase, int>)requirementNotMetCounter, req, 0) < REQUIREMENT_FAIL_COUNT) {
                    notMetRequirements.RemoveAt(i);
                }
            }

            // Notifications are managed only for the active player's buildings and not during a
            // tutorial; otherwise the displayed set is left as it is.
            if (!TutorialManager.instance.isTutorialActive && _building.buildingOwner == Player.activeActor) {
                UpdateNotifications(notMetRequirements);
            }

            ListPool<BuildingRequirementBase>.Return(notMetRequirements);
        }

        private void UpdateNotifications(List<BuildingRequirementBase> notMetRequirements) {
            // Stays empty when notifications are disabled, so the removal pass below withdraws
            // everything currently shown.
            var currentNotifications = HashSetPool<Notification>.Get();

            if (notificationsEnabled) {
                foreach (var req in notMetRequirements) {
                    req.GetNotifications(currentNotifications);
                }

                // Remove suppressed notifications
                var removeList = ListPool<Notification>.Get();
                foreach (var notification in currentNotifications) {
                    // Suppressed types are dropped here, so a suppressed notification that is
                    // already displayed gets withdrawn below.
                    if (NotificationManager.instance.IsNotificationSuppressed(notification.specification)) {
                        removeList.Add(notification);
                    }
                }

                foreach (var notification in removeList) {
                    currentNotifications.Remove(notification);
                }
                ListPool<Notification>.Return(removeList);

                // Add new notifications
                foreach (var notification in currentNotifications) {
                    // BuildingRequirement and BuildingRequirementWarehouseCanReachShops return the
                    // same instance each time, so a notification already shown isn't posted twice.
                    if (!_displayedNotifications.Contains(notification)) {
                        NotificationManager.instance.AddNotification(notification);
                        _displayedNotifications.Add(notification);
                    }
                }
            }

            // Remove old notifications
            var toRemove = ListPool<Notification>.Get();
            // Stale entries are collected first, because _displayedNotifications can't be modified
            // while it is being enumerated.
            foreach (var notification in _displayedNotifications) {
                if (!currentNotifications.Contains(notification)) {
                    toRemove.Add(notification);
                }
            }

            HashSetPool<Notification>.Return(currentNotifications);

            foreach (var notification in toRemove) {
                NotificationManager.instance.RemoveNotification(notification);
                _displayedNotifications.Remove(notification);
            }

            ListPool<Notification>.Return(toRemove);
        }

        private void UpdateAlertIcon() {
            if (!notificationsEnabled || _displayedNotifications.Count == 0) {
                _alertIcon.isVisible = false;
                return;
            }

            Notification icon = null;
            // Only the first element of the set is used; HashSet order isn't defined, so which
            // notification appears is arbitrary when several exist.
            foreach (var notification in _displayedNotifications) {
                icon = notification;
                break;
            }

            _alertIcon.SetNotification(icon);
            _alertIcon.isVisible = true;
        }

        /// <summary>
        /// Either this or OnLateWorldBecameReady enables the checks in CustomUpdate.
        /// </summary>
        public void OnBuilt(Building building) {
            _worldReady = true;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
            _worldReady = true;
        }
    }
}
