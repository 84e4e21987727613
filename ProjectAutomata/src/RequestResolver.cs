/*
 * Base for resolvers that turn a logistic request into transport actions, choosing from candidate
 * receivers and senders while skipping forbidden endpoints. Initialize must supply the path cache
 * before TryGetPath is used. TryGetPath looks up the cached path between the two users' logistics
 * on the given network.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class RequestResolver : ScriptableObject
    {
        protected PathCache _pathCache;

        /// <summary>
        /// The actions list is optional; implementations can append to a list the caller passes in.
        /// </summary>
        public abstract List<LogisticRequestAction> ResolveRequest(LogisticRequest request, List<LogisticNetworkUser> possibleReceivers, List<LogisticNetworkUser> possibleSenders,
                                                                   List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticRequestAction> actions = null);

        public void Initialize(PathCache pathCache)
        {
            _pathCache = pathCache;
        }

        protected bool TryGetPath(TransportManagerUser origin, TransportManagerUser destination, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(origin.logistics, destination.logistics, network, out path);
        }
    }
}
