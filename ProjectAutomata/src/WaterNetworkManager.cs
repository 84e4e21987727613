/*
 * Provides the water network for vehicles: a tile belongs to it when it is water. Vehicle routes
 * come from an A* pathfinder over an eight-direction graph, built once the world is prepared. Tile
 * updates that touch water are collected and applied to the graph once per frame in Update, and
 * buildings get no pathfinder.
 */
using System.Collections.Generic;
using Unity.Jobs;
using Unity.Transforms;
using UnityEngine;

namespace ProjectAutomata
{
    public class WaterNetworkManager : NetworkManager, IWorldPreparedListener
    {
        private PathfinderInstance _vehiclePathfinder;
        private WorldPathfinderGraph _vehiclePathfinderGraph;

        private HashSet<int> _updatedTiles = new HashSet<int>();

        public override PathfinderInstance vehiclePathfinder => _vehiclePathfinder;

        public override PathfinderInstance buildingPathfinder => null;

        public override bool At(int index)
        {
            return World.Water.IsWater(index);
        }

        /// <summary>
        /// Checks only that both tiles are water, not that they are adjacent.
        /// </summary>
        public override bool IsConnected(int index1, int index2)
        {
            return At(index1) && At(index2);
        }

        /// <summary>
        /// Serves as the pathfinder's path validator: an empty path passes, a single tile must be
        /// water, and a longer path needs every consecutive pair to be water.
        /// </summary>
        public bool ValidateVehiclePath(List<int> path)
        {
            if (path.Count == 0)
                return true;
            if (path.Count == 1)
                return At(path[0]);

            for (int i = 0; i < path.Count - 1; i++)
            {
                var from = path[i];
                var to = path[i + 1];
                if (IsConnected(from, to) == false)
                    return false;
            }

            return true;
        }

        [ContextMenu("Debug draw A*")]
        public void DebugDrawAstar()
        {
            _vehiclePathfinderGraph.DebugDraw();
        }

        public void OnWorldPrepared(bool isLoadedFromSavegame)
        {
            World.instance.onWorldTileUpdated += OnTileUpdated;
            var pathfinderParameters = new PathfinderArguments();

            _vehiclePathfinderGraph = new WorldPathfinderGraph(GetCost, null, Tile.dir8I);
            _vehiclePathfinderGraph.BuildGraph();
            _vehiclePathfinder = new PathfinderInstance(Pathfinding.astar,
                _vehiclePathfinderGraph, pathfinderParameters, ValidateVehiclePath);
        }

        private void OnTileUpdated(int tile, WorldUpdateMask worldUpdateMask)
        {
            if ((worldUpdateMask & WorldUpdateMask.WATER) == 0)
                return;

            _updatedTiles.Add(tile);
        }

        /// <summary>
        /// The cost depends only on the target tile: non-water costs int.MaxValue, partial water
        /// 1000, and open water 10 + 2 * the minimum edge height, so height 3 costs 16.
        /// </summary>
        private int GetCost(int @from, int to)
        {
            if (World.Water.IsWater(to) == false)
                return int.MaxValue;

            if (World.Water.IsPartiallyWater(to))
                return 1000;

            return 10 + 2 * World.Height.GetEdgeMinHeight(to);
        }

        /// <summary>
        /// A tile updated several times in one frame is refreshed only once, because the set holds
        /// no duplicates.
        /// </summary>
        private void Update()
        {
            if (_updatedTiles.Count == 0)
                return;

            foreach (var t in _updatedTiles)
            {
                _vehiclePathfinderGraph.UpdateTile(t);
            }

            _updatedTiles.Clear();
        }

        private void OnValidate()
        {
            if (string.IsNullOrEmpty(networkName))
            {
                networkName = "Water";
            }
        }
    }
}
