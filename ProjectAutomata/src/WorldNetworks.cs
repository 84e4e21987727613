using System.Collections.Generic;

namespace ProjectAutomata {
    /// <summary>
    /// Every NetworkManager by name (each registers itself on Awake). Tiles whose network content
    /// was placed or removed are collected from the tile updates and sent once per frame as a
    /// TileUpdateEvent.
    /// </summary>
    public class WorldNetworks : WorldComponent {
        private readonly Dictionary<string, NetworkManager> _networks = new Dictionary<string, NetworkManager>();
        private readonly List<int> _updatedTiles = new List<int>();

        /// <summary>
        /// A later registration under the same name replaces the earlier one.
        /// </summary>
        public void Register(string networkName, NetworkManager network) {
            _networks[networkName] = network;
        }

        /// <summary>
        /// Null for a name nothing registered.
        /// </summary>
        public NetworkManager GetNetwork(string networkName) {
            return networkName != null && _networks.TryGetValue(networkName, out NetworkManager network) ? network : null;
        }

        public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
            if ((updateMask & WorldUpdateMask.TILE_UPDATE) != 0)
                _updatedTiles.Add(tile);
        }

        private void LateUpdate() {
            if (_updatedTiles.Count == 0)
                return;

            EventDispatcher dispatcher = ManagerBehaviour<EventDispatcher>.instance;
            if (dispatcher)
                dispatcher.DispatchEvent(new TileUpdateEvent(_updatedTiles));
            _updatedTiles.Clear();
        }
    }
}
