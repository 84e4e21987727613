/*
 * Provides an air network in which every tile counts as present and every pair of tiles counts as
 * connected, so vehicles route freely over the map. Start builds a multithreaded vehicle
 * pathfinder over a null graph sized to the world, with a path check that accepts any path. No
 * building pathfinder exists, and distance is the tile distance between a path's first two
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;
using ProjectAutomata;

namespace ProjectAutomata
{
    public class AirNetworkManager : NetworkManager
    {
        PathfinderInstance _vehiclePathfinder;
    	NullPathfinderGraph _vehiclePathfinderGraph;

        public override PathfinderInstance vehiclePathfinder
        {
            get { return _vehiclePathfinder; }
        }

        public override PathfinderInstance buildingPathfinder
        {
            get { return null; }
        }

        public void Start()
        {
            var vehiclePathfinderArguments = new PathfinderArguments();

            vehiclePathfinderArguments.options |= PathfinderOptions.MULTITHREADED;

            // Until Start runs, vehiclePathfinder returns null.
            _vehiclePathfinderGraph = new NullPathfinderGraph(World.Size, World.Size);
            _vehiclePathfinder = new PathfinderInstance(Pathfinding.Null, _vehiclePathfinderGraph, vehiclePathfinderArguments, ValidatePath, null);
        }

        private bool ValidatePath(List<int> path)
        {
            return true;
        }

        public override bool At(int index)
        {
            return true;
        }

        public override bool IsConnected(int index1, int index2)
        {
            return true;
        }

        public override int CalculateDistance(List<int> path)
        {
            // Needs at least two entries, and only the first two tiles are measured.
            return (int)Tile.Distance(path[0], path[1]);
        }
    }
}
