/*
 * Cleans up an AI actor's roads after its buildings are removed. When a building goes, its road
 * connection tile is queued if it is a dead end. Update then works through the queue in small
 * batches: it removes queued tiles the actor owns and queues neighbours that have become dead
 * ends. This peels a stub road back tile by tile until it reaches a junction. The queue is saved,
 * so cleanup left unfinished continues after loading.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AiRoadDemolishingAgent : ActorComponent
    {
        /// <summary>
        /// Min and max are both 0.1, so a batch runs about every 0.1 seconds.
        /// </summary>
        public RandomAwait _updateInterval = new RandomAwait { intervalMin = 0.1f, intervalMax = 0.1f };
        public int tilesPerFrame = 5;

        [SavegameSerialized]
        private List<int> _deadEnds = new List<int>();

        /// <summary>
        /// Set in OnWorldBecameReady and not saved.
        /// </summary>
        private ConnectivityNetworkLayer _layer;

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            _layer = ConnectivityNetworks.Road.realityLayer;
            actor.buildings.onBuildingRemoved += OnBuildingDemolished;
        }

        private void OnDestroy()
        {
            actor.buildings.onBuildingRemoved -= OnBuildingDemolished;
        }

        public void OnBuildingDemolished(Building building)
        {
            int connection = building.topology.GetRoadConnection();
            if (!Tile.IsValid(connection))
                return; //Buildings are not required to be connected

            if (!IsDeadEnd(connection))
                return;

            _deadEnds.Add(connection);
        }

        private bool IsDeadEnd(int tile)
        {
            // A dead end reports exactly one connected tile.
            return _layer.CountConnectedTiles(tile) == 1;
        }

        private void Update()
        {
            if (!_updateInterval.Tick(Time.deltaTime))
            {
                return;
            }

            RemoveDeadEndTile();
        }

        private void RemoveDeadEndTile()
        {
            int i = tilesPerFrame;
            while (i-- > 0)
            {
                if (_deadEnds.Count == 0)
                {
                    return;
                }

                // Tiles are taken from the end, so the queue works as a stack.
                int end = _deadEnds.Count - 1;
                int tile = _deadEnds[end];
                _deadEnds.RemoveAt(end);

                // Tiles owned by anyone else stay, but their neighbours are still checked.
                if (_layer.GetOwner(tile) == actor)
                {
                    _layer.Remove(tile);
                }

                // Example: for a three-tile stub ending at a demolished building, its end tile is
                // removed; the middle tile then has one connection and is queued, and so on until
                // a tile with two or more connections remains.
                for (int dir = 0; dir < 4; ++dir)
                {
                    int near = tile + Tile.dir4[dir];
                    if (IsDeadEnd(near))
                    {
                        _deadEnds.Add(near);
                    }
                }
            }
        }
    }
}
