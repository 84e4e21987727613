/*
 * Searches outward over tiles for building placements on a thread-pool worker. It starts from
 * tiles suggested by decorators, then from each hotspot of the placement area in turn.
 * FindPlacement fills the one shared SearchState and queues FindLocationWorker. The worker pops
 * tiles, tries each needed rotation through TryEnqueueResult, and queues unvisited neighbours as
 * the next ring. A ManualResetEventSlim is signalled while no search runs, so only one search uses
 * the shared state at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Bfs Placement Finder")]
    public class BreadthFirstSearchPlacementFinder : PlacementFinder
    {
        /// <summary>
        /// Created signalled, so the first FindPlacement passes its wait at once; it is reset for
        /// the length of each search.
        /// </summary>
        private ManualResetEventSlim _searchFinished = new ManualResetEventSlim(true);

        /// <summary>
        /// One instance is reused by every search, and the worker reads this field directly rather
        /// than its state argument.
        /// </summary>
        private SearchState _searchState = new SearchState();

        private sealed class SearchState
        {
            public Building prefab { get; set; }
            
            public PlacementContext context { get; set; }
            
            public SettlementTier tier { get; set; }
            
            public readonly List<int> suggestedTiles = new List<int>();
            
            public readonly List<int> toVisit = new List<int>();
            
            /// <summary>
            /// Holds the next ring of neighbours, which move into toVisit only once toVisit is
            /// empty and are then sorted by distance to the current hotspot.
            /// </summary>
            public readonly List<int> toVisitNextIteration = new List<int>();
            
            /// <summary>
            /// Cleared whenever a new hotspot starts, so a tile already searched from one hotspot
            /// can be searched again from the next.
            /// </summary>
            public readonly HashSet<int> visited = new HashSet<int>();
            
            public void Dispose()
            {
                this.prefab = null;
                this.context = null;
                this.tier = null;
                this.suggestedTiles.Clear();
                this.toVisit.Clear();
                this.toVisitNextIteration.Clear();
                this.visited.Clear();
            }
        }

        private WaitCallback _findLocationWorker;

        private void StartWorkerThread(SearchState searchState)
        {
            if (_findLocationWorker == null)
            {
                _findLocationWorker = FindLocationWorker;
            }

            ThreadPool.QueueUserWorkItem(_findLocationWorker, searchState);
        }

        private void FindLocationWorker(object state)
        {
            var args = _searchState;
            Building prefab = args.prefab;
            var context = args.context;
            var tier = args.tier;

            IPlacementArea placeableArea = context.placementArea;

            var toSearch = args.toVisit;
            var noPresentClusterShifted = args.toVisitNextIteration;
            var searched = args.visited;
            
            // Suggested tiles go onto the stack first and are marked visited, so they are searched
            // before any hotspot.
            foreach (int suggestedTile in args.suggestedTiles)
            {
                toSearch.Add(suggestedTile);
                searched.Add(suggestedTile);
            }

            var suggestedTilesCount = args.suggestedTiles.Count;

            var hotspots = placeableArea.hotspots;

            var queue = QueuePool<int>.Get();
            
            foreach (var hotspot in hotspots)
            {
                queue.Enqueue(hotspot);
            }

            int currentHotspot = -1;
            
            // With no zone the center is 0, which also turns off the distance filter below.
            int center = context.zone?.center ?? 0;

            Tile.GetCoordinates(center, out int startX, out int startY);
            int minDistance = context.zone?.GetMinDistanceFromZoneCenterAiHint(prefab) ?? 0;
            
            try
            {
                int found = 0;
                
                while (true)
                {
                    if (toSearch.Count == 0)
                    {
                        if (noPresentClusterShifted.Count > 0)
                        {
                            foreach (var pendingTile in noPresentClusterShifted)
                            {
                                toSearch.Add(pendingTile);
                            }

                            noPresentClusterShifted.Clear();

                            // Sorts farthest from the current hotspot first; since tiles are
                            // popped from the end, the nearest is searched next. With the hotspot
                            // at (10,10), a tile at (11,10) is popped before one at (14,10).
                            toSearch.Sort((left, right) =>
                            {
                                Tile.GetCoordinates(currentHotspot, out int currentHotspotX, out int currentHotspotY);
                                
                                Tile.GetCoordinates(left, out var leftX, out var leftY);
                                var leftDeltaX = currentHotspotX - leftX;
                                var leftDeltaY = currentHotspotY - leftY;
                                var leftSqrDist = leftDeltaX * leftDeltaX + leftDeltaY * leftDeltaY;


                                Tile.GetCoordinates(right, out var rightX, out var rightY);
                                var rightDeltaX = currentHotspotX - rightX;
                                var rightDeltaY = currentHotspotY - rightY;
                                var rightSqrDist = rightDeltaX * rightDeltaX + rightDeltaY * rightDeltaY;

                                return rightSqrDist - leftSqrDist;
                            });
                        }
                        else if (queue.Count > 0)
                        {
                            searched.Clear();
                            currentHotspot = queue.Dequeue();
                            toSearch.Add(currentHotspot);
                            searched.Add(currentHotspot);
                        }
                        else
                        {
                            break;
                        }
                    }

                    var topIndex = toSearch.Count - 1;
                    int tile = toSearch[topIndex];
                    toSearch.RemoveAt(topIndex);

                    Tile.GetCoordinates(tile, out int tileX, out int tileY);

                    int deltaX = tileX - startX;
                    int deltaY = tileY - startY;

                    int sqrDistFromCenter = deltaX * deltaX + deltaY * deltaY;
                    
                    // Tiles are kept when there is no zone center or their squared distance
                    // exceeds minDistance; the squared value is what is compared, so a tile 3
                    // columns and 3 rows away counts as 18.
                    if (center <= 0 || sqrDistFromCenter > minDistance)
                    {
                        // Four rotations are tried when the prefab has connections or is not
                        // square, otherwise one: a 2 by 3 prefab without connections still gets 4.
                        int rotationCount = prefab.connectionManager.connections.Length != 0 || (prefab.topology.width != prefab.topology.height) ? 4 : 1;

                        for (int rotationIndex = 0; rotationIndex < rotationCount; rotationIndex++)
                        {
                            var rotationDirection = (Direction)rotationIndex;

                            var placement = _placementPool.Get();
                            placement.tile = tile;
                            placement.rotation = rotationDirection;
                            // The index is the count of tiles popped before this one, shared by
                            // all rotations of the tile.
                            placement.index = found;

                            var affectedTiles = ListPool<int>.Get();
                            prefab.topology.GetAffectedTiles(tile, rotationDirection, affectedTiles);

                            // A placement that TryEnqueueResult does not accept goes straight back
                            // to the pool.
                            if (!TryEnqueueResult(placement, prefab, context, tier, affectedTiles))
                            {
                                Dispose(placement);
                            }

                            // The affected-tile list is returned after each rotation, so its
                            // contents are valid only during TryEnqueueResult.
                            ListPool<int>.Return(affectedTiles);
                        }
                    }

                    found++;

                    // found counts every popped tile, filtered or not, so the first
                    // suggestedTilesCount pops add no neighbours: with 3 suggestions, expansion
                    // starts at the fourth tile.
                    if (found > suggestedTilesCount)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Only the first four offsets of Tile.dir8 are used as neighbours.
                            int nextTile = tile + Tile.dir8[i];
    
                            // A neighbour is queued only when it lies in the current hotspot's
                            // area and HashSet.Add reports it as new.
                            if (!placeableArea.Contains(nextTile, currentHotspot) || !searched.Add(nextTile))
                            {
                                continue;
                            }
    
                            noPresentClusterShifted.Add(nextTile);
                        }
                    }
                    
                    // The stop request is checked once per popped tile, after its rotations are
                    // tried.
                    if (this.state == PlacementFinderState.STOPPING)
                    {
                        break;
                    }
                } 
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                QueuePool<int>.Return(queue);
                
                FlushLowScoreResults();
                _searchState.Dispose();

                this.state = PlacementFinderState.STOPPED;
                
                // Must stay last: FindPlacement blocks or refuses until this runs, so the shared
                // state is already cleared before a new search can fill it.
                _searchFinished.Set();
            }
        }

        public override void FindPlacement(Building prefab, PlacementContext context,
            SettlementTier tier, List<IPlacementFinderDecorator> decorators = null)
        {
            // A zero timeout tests without blocking; a call made while a search is running is
            // logged and ignored. A search whose state reads STOPPED is only releasing its shared
            // state (the worker signals last): that is waited for, so the new search is not lost.
            if (!_searchFinished.Wait(state == PlacementFinderState.STOPPED ? Timeout.Infinite : 0))
            {
                Debug.LogError($"{nameof(FindPlacement)} invoked while state was {state}.");
                return;
            }

            // Reset before the state changes and before the shared state is filled, so a second
            // call now waits or is refused.
            _searchFinished.Reset();

            state = PlacementFinderState.SEARCHING;

            var searchState = _searchState;
            searchState.prefab = prefab;
            searchState.context = context;
            searchState.tier = tier;
            
            if (decorators != null)
            {
                foreach (var decorator in decorators)
                {
                    decorator.GetSuggestedTiles(prefab, context, actor, searchState.suggestedTiles);
                }
            }

            StartWorkerThread(searchState);
        }

        /// <summary>
        /// Returning a placement to the pool calls its Dispose.
        /// </summary>
        private ObjectPool<Placement> _placementPool = new ObjectPool<Placement>(
            constructor: () => new Placement(), 
            onReturn: x => { x.Dispose(); }
        );

        public override void Dispose(Placement placement)
        {
            _placementPool.Return(placement);
        }
    }
}
