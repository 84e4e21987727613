/*
 * Caches one-way pathfinding results between pairs of building logistics on a network, keyed by a
 * hash of both instance ids and the network id. AddPathOneWay takes an entry from a shared pool,
 * stores it and gives it a first refresh. It also registers the entry with the path-validation
 * manager when one exists, and removal hands the entry back to the pool. Refreshes are throttled:
 * an entry is skipped until the fixed cooldown past its update time has elapsed. Queries tell
 * apart three states: a path found, a search still running (not ready), and a finished search with
 * no path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class PathCache
    {
        /// <summary>
        /// Shared by every PathCache instance. Entries are cleared on return, so a reused entry
        /// starts empty.
        /// </summary>
        private static readonly ObjectPool<CachedPath> _cachedPathPool = new ObjectPool<CachedPath>(() => new CachedPath(), x => x.Clear(), null);

        public const float DEFAULT_MIN_UPDATE_COOLDOWN = 1.5f;
        public const float DEFAULT_MAX_UPDATE_COOLDOWN = 4.5f;

        private readonly Dictionary<int, CachedPath> _cache;
        /// <summary>
        /// The constructor always replaces this initial value, so the range in use comes from the
        /// constructor arguments.
        /// </summary>
        private readonly RangedFloat _cooldownRange = new RangedFloat(.75f, 2.25f);

        public float pathUpdateCooldown { get; }
        public PathfinderArguments pathfinderArguments { get; }

        public bool isReady
        {
            get
            {
                foreach (var path in _cache.Values)
                {
                    if (!path.isReady)
                        return false;
                }

                return true;
            }
        }

        public PathCache(float minPathCooldown = DEFAULT_MIN_UPDATE_COOLDOWN, float maxPathCooldown = DEFAULT_MAX_UPDATE_COOLDOWN, PathfinderArguments pathfinderArguments = null)
        {
            _cache = new Dictionary<int, CachedPath>();
            // With the default limits of 1.5 and 4.5, the cooldown is 3 seconds.
            pathUpdateCooldown = (minPathCooldown + maxPathCooldown) * .5f;
            this.pathfinderArguments = pathfinderArguments;
            _cooldownRange = new RangedFloat(minPathCooldown, maxPathCooldown);
        }

        private static int GetCacheKey(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Origin and destination enter the hash in order, so swapping them gives a different
            // key and each direction is its own entry.
            return ((17 * 31 + origin.GetInstanceID()) * 31 + destination.GetInstanceID()) * 31 + network.GetInstanceID();
        }

        public bool TryGetPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network, out List<int> path)
        {
            path = null;
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out var cachedPath))
            {
                // An entry exists, but its own TryGetPath decides whether a usable path is there
                // yet.
                return cachedPath.TryGetPath(out path);
            }

            return false;
        }

        public bool HasPath(TransportRequestHandle request)
        {
            // A request counts as routable only when paths were found in both directions.
            return HasPath(request.origin, request.destination, request.network) && HasPath(request.destination, request.origin, request.network);
        }

        public bool HasPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out var cachedPath))
            {
                // An entry whose search is still running reports false here, the same as a missing
                // entry.
                return cachedPath.wasFound;
            }

            return false;
        }

        public bool AddPath(TransportRequestHandle request)
        {
            return AddPath(request.origin, request.destination, request.network);
        }

        public bool AddPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Both directions are always tried; a false result can leave a one-way entry behind.
            return AddPathOneWay(origin, destination, network) & AddPathOneWay(destination, origin, network);
        }

        public bool AddPathOneWay(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Duplicates are refused, so false means either the entry already exists or no usable
            // connection tiles were found.
            if (Contains(origin, destination, network))
            {
                return false;
            }

            // The origin needs an OUTPUT connection and the destination an INPUT connection on
            // this network; otherwise nothing is cached.
            if (GetPathOriginAndDestination(origin, destination, network, out int originTile, out int destinationTile) == false)
            {
                return false;
            }

            var cachedPath = _cachedPathPool.Get();

            cachedPath.Initialize(originTile, destinationTile, network);
            // Stored before the first update, so queries already see the entry, not ready, while
            // the search runs.
            _cache[GetCacheKey(origin, destination, network)] = cachedPath;
            // false requests no forced recalculation on this first update.
            UpdateCachedPath(cachedPath, false);

            if (ManagerBehaviour<PathValidationManager>.instance)
            {
                ManagerBehaviour<PathValidationManager>.instance.RegisterPath(cachedPath);
            }

            return true;
        }

        public void RemovePath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            // Both directions are removed; a direction with no entry is skipped.
            RemovePathOneWay(origin, destination, network);
            RemovePathOneWay(destination, origin, network);
        }

        /// <summary>
        /// Every entry is offered a refresh; entries still inside their cooldown are left
        /// unchanged.
        /// </summary>
        public void UpdatePaths(bool shouldRecalcPaths)
        {
            foreach (var data in _cache)
            {
                var cachedPath = data.Value;
                UpdateCachedPath(cachedPath, shouldRecalcPaths);
            }
        }

        public List<CachedPath> GetPaths(List<CachedPath> paths)
        {
            // Appends to the given list without clearing it.
            ListPool<CachedPath>.GetIfNull(ref paths);
            
            foreach (KeyValuePair<int, CachedPath> keyValuePair in _cache)
            {
                paths.Add(keyValuePair.Value);
            }

            return paths;
        }

        public bool Contains(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            return _cache.TryGetValue(GetCacheKey(origin, destination, network), out var _);
        }

        public bool IsFindingPathOneWay(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out var cachedPath))
            {
                return !cachedPath.isReady;
            }

            return false;
        }

        public bool HasPathToOrIsFindingPathTo(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out var cachedPath))
            {
                // True for a running search or a found path; false only after a finished search
                // found nothing, or when no entry exists.
                return !cachedPath.isReady || cachedPath.wasFound;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other queries, a missing entry counts as true here. The result is false only
        /// when a finished search in either direction found no path.
        /// </summary>
        public bool HasPathOrIsFindingPath(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            if (_cache.TryGetValue(GetCacheKey(origin, destination, network), out var cachedPath) && cachedPath.isReady && !cachedPath.wasFound)
            {
                return false;
            }
            if (_cache.TryGetValue(GetCacheKey(destination, origin, network), out var cachedPath2) && cachedPath2.isReady && !cachedPath2.wasFound)
            {
                return false;
            }

            return true;
        }

        public void UpdateCachedPath(CachedPath cachedPath, bool shouldRecalcPaths)
        {
            float time = Time.unscaledTime;
            // For example, with cooldown 3 and pathUpdateTime 10, calls before 13 seconds of
            // unscaled time return without updating.
            if (time < cachedPath.pathUpdateTime + pathUpdateCooldown)
                return;

            // The first argument is the current unscaled time plus a random offset within the
            // cooldown range, 1.5 to 4.5 with the defaults.
            cachedPath.UpdatePath(time + Random.Range(_cooldownRange.minValue, _cooldownRange.maxValue), shouldRecalcPaths, pathfinderArguments);
        }

        public void DrawGizmos()
        {
            // A set, so tiles shared by several found paths are drawn only once.
            var cts = HashSetPool<int>.Get();
            
            foreach (var path in _cache.Values)
            {
                if (path.wasFound)
                {
                    foreach (var pathTile in path.tiles)
                    {
                        cts.Add(pathTile);
                    }
                }
            }

            var original = Gizmos.color;
            Gizmos.color = Color.magenta;

            foreach (var pathTile in cts)
            {
                Gizmos.DrawCube(World.Pos(pathTile) + Vector3.up, 0.5f * Vector3.one);
            }

            // Restores the earlier gizmo colour so later drawing is not tinted magenta.
            Gizmos.color = original;
            HashSetPool<int>.Return(cts);
        }

        private void RemovePathOneWay(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network)
        {
            int cacheKey = GetCacheKey(origin, destination, network);
            if (!_cache.TryGetValue(cacheKey, out var cachedPath))
            {
                return;
            }

            _cachedPathPool.Return(cachedPath);
            
            if (ManagerBehaviour<PathValidationManager>.instance)
            {
                ManagerBehaviour<PathValidationManager>.instance.DeregisterPath(cachedPath);
            }

            _cache.Remove(cacheKey);
        }

        private bool GetPathOriginAndDestination(BuildingLogistics origin, BuildingLogistics destination, NetworkManager network, out int originTile, out int destinationTile)
        {
            // -1 means no tile found; both stay -1 when no qualifying pair exists.
            destinationTile = originTile = -1;

            var oConManager = origin.building.connectionManager;
            var dConManager = destination.building.connectionManager;

            // Keeps the closest output–input pair by squared tile distance; on equal distances,
            // the first pair found is kept.
            float dist = float.PositiveInfinity;

            foreach (var oConnection in oConManager.connections)
            {
                if ((oConnection.connectionType & ConnectionFlags.OUTPUT) == 0)
                    continue;

                if (oConnection.networkManager != network)
                    continue;

                int origTile = oConnection.GetConnectionTile();

                foreach (var dConnection in dConManager.connections)
                {
                    if ((dConnection.connectionType & ConnectionFlags.INPUT) == 0)
                        continue;

                    if (dConnection.networkManager != network)
                        continue;

                    int destTile = dConnection.GetConnectionTile();
                    var tmp = Tile.DistanceSq(origTile, destTile);

                    if (tmp < dist)
                    {
                        dist = tmp;
                        originTile = origTile;
                        destinationTile = destTile;
                    }
                }
            }

            // Both tiles are set together, so true means at least one OUTPUT–INPUT pair exists on
            // this network.
            return originTile >= 0 && destinationTile >= 0;
        }
    }
}
