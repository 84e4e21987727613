/*
 * On its own randomized interval, records whether the logistic user can reach its module owner's
 * endpoint over the road network, counting a path search still in progress as reachable.
 * IsRequirementMet returns that cached answer.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class BuildingRequirementLogisticUserCanReachWarehouse : BuildingRequirement, ICustomUpdateble {
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name
        /// updateInterval.
        /// </summary>
        [FormerlySerializedAs("updateInterval")]
        public RandomAwait localCheckInterval = new RandomAwait {
            intervalMin = 3f,
            intervalMax = 5f
        };

        LogisticNetworkUser _user;
        ConnectivityNetwork _network;
        bool _canReachWarehouse;

        protected override void Awake() {
            base.Awake();
            _user = GetComponent<LogisticNetworkUser>();
            _network = ConnectivityNetworks.Road;
            // Starts met, so a new building isn't flagged before its first interval check.
            _canReachWarehouse = true;
        }

        protected override void OnEnable() {
            base.OnEnable();
            CustomUpdateManager.instance.Register(this);
        }

        public void CustomUpdate() {
            if (!localCheckInterval.Tick(Time.unscaledDeltaTime)) {
                return;
            }

            _canReachWarehouse = !_user.moduleOwnerEndpoint || //No module owner endpoint -> Direct return true, has no need for a warehouse
                            _user.transport.HasPathOrIsFindingPath(_user.moduleOwnerEndpoint.logistics, _network);
        }

        public override bool IsRequirementMet() {
            return _canReachWarehouse;
        }
    }
}
