using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Owns the tile locking of road traffic: trucks reserve the quadrants of the tiles ahead of
    /// them and wait until they may enter. Loads after the VehicleManager, whose vehicles the
    /// saved locks are checked against.
    /// </summary>
    [SavegameManagerObject(queue = 120)]
    public class TrafficManager : ManagerBehaviour<TrafficManager>
    {
        /// <summary>
        /// How many tiles a truck reserves ahead of the one it is on.
        /// </summary>
        public int lockAheadAmount = 3;

        [Header("Debug")]
        public bool showLockingDebug;
        public int lockingDebugLayer;

        [SavegameSerialized]
        private LockingManager _lockingManager;

        private readonly LockingQuadrantProvider _quadrantProvider = new LockingQuadrantProvider();

        public LockingManager lockingManager => _lockingManager;

        /// <summary>
        /// Null unless showLockingDebug was set when traffic was initialized.
        /// </summary>
        public LockingDebugManager lockingDebug { get; private set; }

        /// <summary>
        /// A new game gets empty locks; a loaded one keeps the loaded locks. Locking only acts
        /// while the difficulty has traffic switched on.
        /// </summary>
        public void Initialize(bool isLoadedFromSavegame)
        {
            if (!isLoadedFromSavegame || _lockingManager == null)
            {
                _lockingManager = new LockingManager(World.Size);
            }

            _lockingManager.enabled = ManagerBehaviour<GameParametersManager>.instance.difficulty.traffic;

            lockingDebug?.SetEnabled(false);
            lockingDebug = null;
            if (showLockingDebug)
            {
                lockingDebug = new LockingDebugManager(_lockingManager, lockingDebugLayer);
                lockingDebug.SetEnabled(true);
            }
        }

        public void UpdateDebugVisualization()
        {
            lockingDebug?.Update();
        }

        /// <summary>
        /// One lock entry per tile the points pass through, on the ground layer, with the
        /// quadrants of all points on that tile.
        /// </summary>
        public void CalculatePathQuadrants(ReadOnlyList<Vector3> path, List<LockInfo> lockInfo)
        {
            lockInfo.Clear();
            for (int i = 0; i < path.count; i++)
            {
                AddPoint(path[i], TunnelBridgeModule.GROUND_LAYER, lockInfo);
            }
        }

        /// <summary>
        /// One lock entry per tile the waypoints pass through, in the same order as the tiles a
        /// mover counts along the waypoint path. Tiles inside a bridge or tunnel of the tile path
        /// lock on the bridge or tunnel layer, so traffic below or above is not blocked.
        /// </summary>
        public void CalculatePathQuadrants(WaypointPath waypointPath, List<int> tilePath, TunnelBridgeModule tunnelBridgeModule, List<LockInfo> lockInfo)
        {
            lockInfo.Clear();
            var wormholeLayers = new Dictionary<int, byte>();
            if (tilePath != null)
            {
                for (int i = 0; i < tilePath.Count - 1; i++)
                {
                    if (Tile.IsAdjacent(tilePath[i], tilePath[i + 1]))
                    {
                        continue;
                    }

                    byte layer = tunnelBridgeModule != null && tunnelBridgeModule.HasTunnelEntrance(tilePath[i])
                        ? TunnelBridgeModule.TUNNEL_LAYER
                        : TunnelBridgeModule.BRIDGE_LAYER;
                    var between = PathHelper.GetTilesInbetweenWormhole(tilePath[i], tilePath[i + 1]);
                    foreach (int tile in between)
                    {
                        wormholeLayers[tile] = layer;
                    }
                    ListPool<int>.Return(between);
                }
            }

            for (int i = 0; i < waypointPath.count; i++)
            {
                waypointPath.GetWaypoint(i, out Vector3 position, out Quaternion _);
                int tile = Tile.GetIndex(position);
                byte layer;
                if (!wormholeLayers.TryGetValue(tile, out layer))
                {
                    layer = TunnelBridgeModule.GROUND_LAYER;
                }
                AddPoint(position, layer, lockInfo);
            }
        }

        private void AddPoint(Vector3 position, byte layer, List<LockInfo> lockInfo)
        {
            int tile = Tile.GetIndex(position);
            byte quadrants = _quadrantProvider.GetQuadrantsFlat(position);
            int last = lockInfo.Count - 1;
            if (last >= 0 && lockInfo[last].tile == tile)
            {
                var info = lockInfo[last];
                info.quadrants |= quadrants;
                lockInfo[last] = info;
                return;
            }

            lockInfo.Add(new LockInfo { tile = tile, layer = layer, quadrants = quadrants });
        }
    }
}
