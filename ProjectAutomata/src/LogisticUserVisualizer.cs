/*
 * Shows lines from a logistic network user to the other users in its network graph, which is
 * looked up lazily from the owner's logistic network by building prefab. Until the graph is found,
 * the visualizer has no users to show.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticUserVisualizer : LogisticVisualizer
    {
        NetworkGraph _graph;

        LazyComponentRef<LogisticNetworkUser> _user;
        public LogisticNetworkUser user {
            get { return _user.Get(this); }
        }

        protected override IEnumerable<LogisticNetworkUser> connectedUsers {
            get { return _graph != null ? (IEnumerable<LogisticNetworkUser>)_graph.users : new LogisticNetworkUser[0]; }
        }

        protected override bool IsConnected(LogisticNetworkUser otherUser)
        {
            return otherUser && (_graph?.AreConnected(otherUser, user) ?? false);
        }

        protected override void Update()
        {
            if (_graph == null)
            {
                // Retried every frame until the network has a graph for this prefab.
                building.buildingOwner.logisticNetwork.TryGetGraphForPrefab(building.prefab, out _graph);
            }
            base.Update();
        }
    }
}
