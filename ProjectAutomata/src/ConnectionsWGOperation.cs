/*
 * Links region centers by road along a minimum spanning tree of squared center distances, then
 * connects one region to each map border that is not a coast, and finally creates the state
 * building. OnExecuting creates a private pathfinder copy and OnExecuted destroys it, so Execute
 * depends on running between them. For each link a path is found, placed on the road reality layer
 * and validated. Failures are logged and skipped rather than failing the operation.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Connections")]
    public class ConnectionsWGOperation : WGOperation
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building statePrefab;
        
        public AiSharedPathfinder sharedPathfinder;
        private AiSharedPathfinder _sharedPathfinderInstance;

        /// <summary>
        /// Kruskal's algorithm. Each candidate pair (i, j) is encoded as i * n + j, candidates are
        /// sorted by distance, and union-find rejects pairs that would close a cycle.
        /// </summary>
        private IEnumerable<Int2> MinSpanningTree(int[] tiles)
        {
            var tileCount = tiles.Length;

            // There are n² codes, covering self-pairs and both orders of each pair. For example, 3
            // centers give 9 codes, and code 5 decodes to (5 / 3, 5 % 3) = (1, 2).
            var vertices = (int) Mathf.Pow(tileCount, 2);
            var sortedVertices = new List<int>(vertices);
            for (var i = 0; i < vertices; i++)
            {
                sortedVertices.Add(i);
            }

            // Squared distance gives the same order as distance without a square root.
            sortedVertices =
                sortedVertices.OrderBy(e => Tile.DistanceSq(tiles[e / tileCount], tiles[e % tileCount])).ToList();

            var vertexSets = new int[tileCount];
            for (var v = 0; v < tileCount; v++)
            {
                vertexSets[v] = v;
            }

            foreach (var v in sortedVertices)
            {
                int v1 = v / tileCount, v2 = v % tileCount;
                if (v1 == v2)
                {
                    continue;
                }

                // Both ends are already joined, so this pair would make a cycle.
                int set1 = GetSet(ref vertexSets, v1), set2 = GetSet(ref vertexSets, v2);
                if (set1 == set2)
                {
                    continue;
                }

                // Results are yielded lazily, so the tree is built while Execute places paths. At
                // most n - 1 pairs come out.
                yield return new Int2(v1, v2);
                // Both values are roots from GetSet, so this merges the two sets.
                vertexSets[set2] = set1;
            }
        }


        /// <summary>
        /// Union-find lookup with path compression: it follows parents to the root, then points
        /// every vertex it visited straight at that root. For example, sets [0, 0, 1] and vertex 2
        /// follow 2 → 1 → 0 and leave [0, 0, 0].
        /// </summary>
        private int GetSet(ref int[] sets, int vertex)
        {
            var subset = new List<int>();
            while (vertex != sets[vertex])
            {
                subset.Add(vertex);
                vertex = sets[vertex];
            }

            foreach (var i in subset)
            {
                sets[i] = vertex;
            }

            return vertex;
        }

        public override void OnExecuting(WGBlackboard blackboard)
        {
            base.OnExecuting(blackboard);
            _sharedPathfinderInstance = Instantiate(sharedPathfinder);
            _sharedPathfinderInstance.panic = int.MaxValue;
            _sharedPathfinderInstance.Initialize();
        }

        public override void OnExecuted(WGBlackboard blackboard)
        {
            // Releases the copy made in OnExecuting.
            DestroyImmediate(_sharedPathfinderInstance);
            base.OnExecuted(blackboard);
        }

        public override WGResult Execute(WGBlackboard blackboard)
        {
            var regions = RegionManager.instance.regions;
            
            var regionCenters = regions.Select(x => x.center).ToArray();

            var regionConnections = MinSpanningTree(regionCenters);

            var connectivityNetworkLayer = ConnectivityNetworks.Road.realityLayer;
            
            foreach (var connection in regionConnections)
            {
                var start = regionCenters[connection.x];
                var end = regionCenters[connection.y];
                var path = _sharedPathfinderInstance.
                    FindPath(start, end, State.instance);
                if (!path.wasFound)
                {
                    Debug.LogError($"Could not find path between regions {start} and {end}.");
                    continue;
                }

                if (!ConnectivityUtils.PlacePathAndValidate(connectivityNetworkLayer, path.tiles, State.instance))
                {
                    Debug.LogError($"Could not place path between regions {start} and {end}.");
                    continue;
                }

                // Registers the placed road between the two centers with the state's pathfinder.
                State.instance.pathfinder.AddConnection(start, end, path.tiles);
            }

            // The first four entries of Tile.directions serve as the candidate borders.
            var edgeDirections =
                Tile.directions.Take(4);

            if (blackboard.TryGetValue(CoastlinesWGOperation.COASTLINES_BLACKBOARD_ID,
                out List<Direction> coastlineDirections))
            {
                // Borders turned into coasts by CoastlinesWGOperation get no road.
                edgeDirections = edgeDirections.Except(coastlineDirections);
            }

            foreach (var border in edgeDirections)
            {
                // Regions are tried nearest to the border first, and the break below stops after
                // the first success, so each border gets at most one connection.
                foreach (var region in regions.OrderBy(region => Tile.DistanceToBorder(region.center, border)))
                {
                    var regionCenter = region.center;
                    var path = _sharedPathfinderInstance.FindPathToBorder(regionCenter,
                        border, State.instance);
                    if (!path.wasFound)
                        continue;


                    if (!ConnectivityUtils.PlacePathAndValidate(connectivityNetworkLayer, path.tiles, State.instance))
                    {
                        Debug.LogError($"Could not place path between region {regionCenter} and border {border}.");
                        continue;
                    }

                    // Guards the index of the last tile below against an empty path.
                    if (path.tiles.Count <= 0) continue;

                    // The last tile of the path is the one at the border.
                    var target = path.tiles[path.tiles.Count - 1];

                    State.instance.AddStateConnection(target, regionCenter, path);
                    connectivityNetworkLayer.UpdateTile(target, true);
                    break;
                }
            }

            // Runs once, after all connections are placed.
            State.CreateBuilding(statePrefab);
            return WGResult.Success();
        }
    }
}
