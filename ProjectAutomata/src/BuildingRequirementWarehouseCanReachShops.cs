/*
 * Checks that shops pulling from this warehouse can reach it by road. It looks at each shop client
 * served by this warehouse that sells a product now in stock, and asks for a road path or a path
 * search to the warehouse. The first unreachable shop fails the requirement and becomes the
 * notification's context. GetNotifications reports from the result of the last IsRequirementMet
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingRequirementWarehouseCanReachShops : BuildingRequirementBase {
        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification pathingErrorNotification;

        private Warehouse _warehouse;
        private List<IWarehouseClient> _clients = new List<IWarehouseClient>();
        private NetworkManager _network;
        private Notification _notification;
        private bool _requirementMet;

        void Awake() {
            _warehouse = GetComponent<Warehouse>();
            _network = ConnectivityNetworks.Road;
            // Built once and reused; only its context changes from check to check.
            _notification = new Notification(pathingErrorNotification, building, null);
        }

        public override bool IsRequirementMet() {
            // Reset first, so that the SHOPS_NO early return also clears an earlier failure.
            _requirementMet = true;
            if (_warehouse.awhPullMode == Warehouse.AwhPullMode.SHOPS_NO) {
                return true;
            }

            // The list is reused and cleared, so clients from the previous check don't remain.
            _clients.Clear();
            _warehouse.GetClients(Warehouse.Operation.PULL, _clients);

            foreach (var client in _clients) {
                if (!(client is ShopWarehouseClient shopClient)) {
                    continue;
                }

                if (!AnySoldProductStored(shopClient.shop)) {
                    continue;
                }

                if (shopClient.warehouse != _warehouse) {
                    continue;
                }

                if (!shopClient.transport.HasPathOrIsFindingPath(_warehouse.logistics, _network)) {
                    _requirementMet = false;
                    _notification.context = shopClient.logistics;
                    break;
                }
            }

            return _requirementMet;
        }

        private bool AnySoldProductStored(Shop shop) {
            foreach (var product in shop.sold) {
                if (_warehouse.storage.Count(product) > 0) {
                    return true;
                }
            }

            return false;
        }

        public override void GetNotifications(ICollection<Notification> notifications) {
            if (!_requirementMet) {
                notifications.Add(_notification);
            }
        }
    }
}
