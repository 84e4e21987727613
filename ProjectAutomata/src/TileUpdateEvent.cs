using System.Collections.Generic;

namespace ProjectAutomata {
    /// <summary>
    /// Dispatched through EventDispatcher with the tiles whose network content changed since the
    /// last dispatch; receivers copy the list if they keep it.
    /// </summary>
    public struct TileUpdateEvent {
        public readonly List<int> allTiles;

        public TileUpdateEvent(List<int> allTiles) {
            this.allTiles = allTiles;
        }
    }
}
