/*
 * Tracks the network users built from one building prefab on one logistic network, keeping cached
 * paths between every pair of them. RegisterUser requests paths in both directions to each
 * existing user before adding the new one. DeregisterUser removes the user first, then drops its
 * paths. Sender queries keep users that are reachable both ways, can provide the product, share
 * the right owner and have the user-enabled flag. Endpoint queries walk an endpoint's connected
 * users instead. UpdateGraph asks the cache to refresh, so results change as pathfinding
 * completes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class NetworkGraph
    {
        private Building _prefab;
        private LogisticNetworkUser _prefabNetworkUser;
        private PathCache _paths;
        private NetworkManager _network;

        private List<LogisticNetworkUser> _users = new List<LogisticNetworkUser>();

        /// <summary>
        /// Passed to CanProvide when senders are filtered; Initialize overwrites this default.
        /// </summary>
        private bool _ignoreProductRequests = true;

        public Building prefab => _prefab;
        public LogisticNetworkUser prefabNetworkUser => _prefabNetworkUser;
        public ReadOnlyList<LogisticNetworkUser> users => new ReadOnlyList<LogisticNetworkUser>(_users);

        public void Initialize(Building prefab, PathCache pathCache, bool ignoreRequests)
        {
            _prefab = prefab;
            _paths = pathCache;
            _ignoreProductRequests = ignoreRequests;
            // The network comes from the prefab's user, and every path key in this graph uses it.
            _prefabNetworkUser = _prefab.GetComponent<LogisticNetworkUser>();

            if (!_prefabNetworkUser)
            {
                Debug.LogError("Creating graph for " + prefab.buildingName + " with no LogisticNetworkUser!");
                return;
            }

            _network = _prefabNetworkUser.logisticNetwork;
        }


        public void RegisterUser(LogisticNetworkUser user)
        {
            // The new user is not yet in the list, so it is never paired with itself. With n
            // existing users, n two-way pairs are requested.
            foreach (var otherUser in _users)
            {
                _paths.AddPath(otherUser.logistics, user.logistics, _network);
            }

            _users.Add(user);
        }

        public void DeregisterUser(LogisticNetworkUser user)
        {
            // Removing the user first keeps the loop below from trying to drop a path from the
            // user to itself.
            _users.Remove(user);

            foreach (var otherUser in _users)
            {
                _paths.RemovePath(otherUser.logistics, user.logistics, _network);
            }
        }

        public List<LogisticNetworkUser> GetSenders(LogisticNetworkUser target, ProductDefinition product, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);
            
            foreach (var user in _users)
            {
                // Cached paths are required in both directions, so a user still being searched, or
                // reachable only one way, is skipped.
                if (user != target && _paths.HasPath(user.logistics, target.logistics, _network) && _paths.HasPath(target.logistics, user.logistics, _network) && user.CanProvide(product, _ignoreProductRequests) && IsEnabled(user))
                {
                    users.Add(user);
                }
            }

            return users;
        }
        
        /// <summary>
        /// Collects senders for every connected user that has the endpoint's owner and is connected
        /// to its owner. Results are merged without duplicates and limited to buildings of that
        /// same owner.
        /// </summary>
        public List<LogisticNetworkUser> GetSenders(LogisticNetworkEndpoint endpoint, ProductDefinition product, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);
            
            // Scratch list cleared for each connected user; only the caller's list accumulates
            // across users.
            List<LogisticNetworkUser> local = ListPool<LogisticNetworkUser>.Get();
            foreach (var user in endpoint.connectedUsers)
            {
                if (ReferenceEquals(user.building.buildingOwner, endpoint.building.buildingOwner) && user.IsConnectedToOwner())
                {
                    local.Clear();
                    GetSenders(user, product, local);
                    foreach (var sender in local)
                    {
                        // Contains is a linear scan, so deduplication cost grows with the number
                        // of senders already collected.
                        if (ReferenceEquals(sender.building.buildingOwner, endpoint.building.buildingOwner) && !users.Contains(sender))
                        {
                            users.Add(sender);
                        }
                    }
                }
            }
            ListPool<LogisticNetworkUser>.Return(local);
            return users;
        }

        /// <summary>
        /// Returns the first connected user built from this graph's prefab; when several match, the
        /// order of connectedUsers decides which one.
        /// </summary>
        public bool TryGetInRange(LogisticNetworkEndpoint endpoint, out LogisticNetworkUser found)
        {
            found = null;
            foreach (var user in endpoint.connectedUsers)
            {
                if (user.building.prefab == prefab)
                {
                    found = user;
                    return true;
                }
            }

            return false;
        }
        
        public bool TryGetPath(LogisticNetworkUser from, LogisticNetworkUser to, out List<int> path)
        {
            return _paths.TryGetPath(from.logistics, to.logistics, _network, out path);
        }

        /// <summary>
        /// Unlike GetConnectedUsers, this adds every connected user with no owner, enabled-flag or
        /// path check.
        /// </summary>
        public List<LogisticNetworkUser> GetUsersInRange(LogisticNetworkEndpoint endpoint, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            foreach (var user in endpoint.connectedUsers)
            {
                users.Add(user);
            }

            return users;
        }

        public List<LogisticNetworkUser> GetConnectedUsers(LogisticNetworkEndpoint endpoint, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            foreach (var user in endpoint.connectedUsers)
            {
                // The path tested is the user's own transport route from the endpoint on its
                // endpoint network, not this graph's path cache.
                if (ReferenceEquals(user.building.buildingOwner, endpoint.building.buildingOwner) && IsEnabled(user) && user.transport.HasPath(endpoint.logistics, user.endpointNetwork))
                {
                    users.Add(user);
                }
            }

            return users;
        }

        private bool IsEnabled(LogisticNetworkUser u)
        {
            return u.building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
        }

        public void UpdateGraph()
        {
            // Passing true asks every cached path to recalculate, but each one is still held back
            // by the cache's cooldown.
            _paths.UpdatePaths(true);
        }

        public bool AreConnected(LogisticNetworkUser first, LogisticNetworkUser second)
        {
            return _paths.HasPath(first.logistics, second.logistics, _network) && _paths.HasPath(second.logistics, first.logistics, _network);
        }

        public void OnDrawGizmos()
        {
            // Each unordered pair is visited once and drawn when a path exists from the
            // lower-indexed user to the higher one.
            for (int i = 0; i < _users.Count - 1; i++)
            {
                for (int j = i + 1; j < _users.Count; j++)
                {
                    if (_paths.HasPath(_users[i].logistics, _users[j].logistics, _network))
                    {
                        Gizmos.DrawLine(_users[i].building.transform.position + Vector3.up, _users[j].building.transform.position + Vector3.up);
                    }
                }
            }
        }
    }
}
