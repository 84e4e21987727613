using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Keeps the State's road connections, between region centres and from region centres to the
    /// map border, so their tiles are protected from demolition and can be laid again.
    /// </summary>
    [SavegameEntityComponent]
    public class StatePathfinder : MonoBehaviour
    {
        [Serializable]
        public class Connection
        {
            public int tile;
            public int connectedToTile;
            public int[] path;
        }

        [SavegameSerialized]
        private List<Connection> _connections = new List<Connection>();

        private HashSet<int> _importantTiles;

        /// <summary>
        /// connectedToTile is -1 and path null for a connection that has no road of its own.
        /// </summary>
        public void AddConnection(int tile, int connectedToTile = -1, List<int> path = null)
        {
            _connections.Add(new Connection
            {
                tile = tile,
                connectedToTile = connectedToTile,
                path = path?.ToArray()
            });
            _importantTiles = null;
        }

        /// <summary>
        /// Removes every connection that starts at the tile.
        /// </summary>
        public void RemoveConnection(int tile)
        {
            _connections.RemoveAll(c => c.tile == tile);
            _importantTiles = null;
        }

        /// <summary>
        /// Lays the road of every connection that starts or ends at the tile again, owned by the
        /// State; a road that can no longer be placed is logged and left.
        /// </summary>
        public void RebuildConnectionsForTile(int tile)
        {
            var layer = ConnectivityNetworks.Road.realityLayer;
            foreach (var connection in _connections)
            {
                if ((connection.tile != tile && connection.connectedToTile != tile) || connection.path == null || connection.path.Length == 0)
                {
                    continue;
                }

                if (!layer.PlacePathAndValidate(new List<int>(connection.path), State.instance))
                {
                    Debug.LogError($"Could not rebuild state connection between {connection.tile} and {connection.connectedToTile}.");
                }
            }
        }

        /// <summary>
        /// True for the tiles of any State connection, which must not be demolished.
        /// </summary>
        public bool IsImportantTile(int tile)
        {
            if (_importantTiles == null)
            {
                _importantTiles = new HashSet<int>();
                foreach (var connection in _connections)
                {
                    _importantTiles.Add(connection.tile);
                    if (connection.path != null)
                    {
                        _importantTiles.UnionWith(connection.path);
                    }
                }
            }

            return _importantTiles.Contains(tile);
        }

        public void AfterSavegameLoad()
        {
            _importantTiles = null;
        }
    }
}
