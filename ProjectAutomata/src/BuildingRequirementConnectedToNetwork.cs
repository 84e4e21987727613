/*
 * Periodically decides whether the building's logistic network user is linked to at least one
 * other user in the owner's network graph for this prefab, and caches the answer for
 * IsRequirementMet. The graph is looked up lazily and dropped when the building changes owner, so
 * the next tick fetches it from the new owner's network.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingRequirementConnectedToNetwork : BuildingRequirement, ICustomUpdateble {
        public RandomAwait updateInterval;

        private LogisticNetworkUser _user;
        private NetworkGraph _graph;
        private bool _connected;

        protected override void Awake() {
            base.Awake();

            _user = GetComponent<LogisticNetworkUser>();
            // Starts as connected, so nothing is reported before the first tick; without a
            // LogisticNetworkUser the CustomUpdate isn't registered and this value stays.
            _connected = true;
            building.onOwnerChanged += OnOwnedChanged;
        }

        protected override void OnEnable() {
            base.OnEnable();
            if (_user != null) {
                CustomUpdateManager.instance.Register(this);
            }
        }

        private void OnDestroy() {
            building.onOwnerChanged -= OnOwnedChanged;
        }

        private void OnOwnedChanged(IActorOwned obj, IActor oldOwned, IActor newOwner) {
            _graph = null;
        }

        public override bool IsRequirementMet() {
            return _connected;
        }

        public void CustomUpdate() {
            if (!updateInterval.Tick(Time.unscaledDeltaTime)) {
                return;
            }

            if (!GameOptions.logisticRequestsEnabled) {
                _connected = true;
                return;
            }

            if (_graph == null && !building.buildingOwner.logisticNetwork.TryGetGraphForPrefab(building.prefab, out _graph)) {
                _connected = true;
                return;
            }

            // A lone user has nobody to connect to and is treated as connected.
            if (_graph.users.count == 1) {
                _connected = true;
                return;
            }

            _connected = false;
            // E.g. users A (this), B and C with A linked only to C: true once C is reached.
            foreach (LogisticNetworkUser user in _graph.users) {
                if (user != _user && _graph.AreConnected(_user, user)) {
                    _connected = true;
                    break;
                }
            }
        }
    }
}
