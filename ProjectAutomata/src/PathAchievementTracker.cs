/*
 * Updates the tunnel and bridge stats when the active player places a path. It finds the wormhole
 * segments along the path and records the longest straight distance found for each type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class PathAchievementTracker : MonoBehaviour {
        public Stat tunnelsStat;
        public Stat bridgesStat;

        private void Start() {
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameActionPerformedEvent>(this, OnPathPlaced);
        }

        private void OnDestroy() {
            // Skips deregistration when the dispatcher instance no longer exists.
            if (ManagerBehaviour<EventDispatcher>.instance) {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<GameActionPerformedEvent>(this);
            }
        }

        private void OnPathPlaced(GameActionPerformedEvent gameEvent) {
            // Actions performed by any other actor are ignored.
            if (!ReferenceEquals(gameEvent.performer, Player.activeActor)) {
                return;
            }
            
            PathPlacedGameAction placedPath = gameEvent.action as PathPlacedGameAction;
            if (placedPath == null) {
                return;
            }
            
            // Every type starts at 0, so indexing works for any type found, and a path with no
            // tunnels or bridges sets both stats to 0.
            Dictionary<WormholeType, float> wormholeTypeToDistance = new Dictionary<WormholeType, float> {{WormholeType.BRIDGE, 0f}, {WormholeType.TUNNEL, 0f}, {WormholeType.NONE, 0f}};
            foreach (KeyValuePair<int,int> pair in PathHelper.FindWormholes(placedPath.path)) {
                //Figure out if there's a wormhole and what it's type is
                WormholeType wormholeType;
                int exit;
                // A pair counts only if a registered wormhole starts at the pair's first tile and
                // exits at its second.
                if (WormholeManager.instance.TryGetWormholeAtLocation(pair.Key, out wormholeType, out exit) && exit == pair.Value) {
                    wormholeTypeToDistance[wormholeType] = Mathf.Max(Tile.DistanceStraight(pair.Key, pair.Value), wormholeTypeToDistance[wormholeType]);
                }
            }
            tunnelsStat?.SetValue(wormholeTypeToDistance[WormholeType.TUNNEL]);
            bridgesStat?.SetValue(wormholeTypeToDistance[WormholeType.BRIDGE]);
        }
    }
}
