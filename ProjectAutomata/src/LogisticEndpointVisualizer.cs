/*
 * Draws connection lines from a logistic endpoint to its users, counting a user as connected only
 * when its transport has a road path to this building's logistics.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticEndpointVisualizer : LogisticVisualizer
    {
        LazyComponentRef<LogisticNetworkEndpoint> _endpoint;
        public LogisticNetworkEndpoint endpoint {
            get { return _endpoint.Get(this); }
        }

        protected override IEnumerable<LogisticNetworkUser> connectedUsers {
            get { return endpoint.connectedUsers; }
        }

        protected override bool IsConnected(LogisticNetworkUser user)
        {
            // A destroyed or missing user counts as not connected.
            return user && user.transport.HasPath(logistics, ConnectivityNetworks.Road);
        }
    }
}
