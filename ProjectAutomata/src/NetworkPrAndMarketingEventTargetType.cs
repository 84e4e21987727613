/*
 * Resolves an event target to the live connectivity network whose name matches the configured
 * network asset, and names that target by the network's name.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Network")]
    public class NetworkPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
    {
        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;

        public override object GetTargetObject(SettlementBase settlement, int seed, ref string serializedData)
        {
            return ConnectivityNetworkManager.instance.GetNetwork(network.networkName);
        }

        /// <summary>
        /// The cast throws for anything but a ConnectivityNetwork.
        /// </summary>
        public override string GetTargetObjectName(object targetObject) => ((ConnectivityNetwork) targetObject).networkName;
    }
}
