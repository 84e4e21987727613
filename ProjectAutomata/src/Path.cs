/*
 * Holds one pathfinding request and its result, shared between the caller and the thread doing the
 * search. Initialize sets the endpoints, clears the flags and creates a fresh ready event.
 * SearchFinished stores the tiles and cost, runs the post-process delegate, marks the path ready
 * and signals the event, and WaitForReady blocks on that event. Reset marks the path inactive,
 * which makes a running A* search stop without reporting, and empties both tile lists.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class Path
    {
        [SavegameSerialized] private int _start;
        [SavegameSerialized] private int _target;
        [SavegameSerialized] private int _cost;
        [SavegameSerialized] private bool _isReady;
        [SavegameSerialized] private bool _wasFound;
        [SavegameSerialized] private List<int> _tiles;
        [SavegameSerialized] private List<Vector3> _pathPostProcessed;
        [SavegameSerialized] private bool _isActive;

        public int start { get { return _start; } private set { _start = value; } }

        public int target { get { return _target; } private set { _target = value; } }

        public int cost { get { return _cost; } private set { _cost = value; } }

        public bool isReady { get { return _isReady; } private set { _isReady = value; } }

        public bool wasFound { get { return _wasFound; } private set { _wasFound = value; } }

        public List<int> tiles { get { return _tiles; } private set { _tiles = value; } }

        public List<Vector3> pathPostProcessed { get { return _pathPostProcessed; } private set { _pathPostProcessed = value; } }

        public bool isActive { get { return _isActive; } }

        /// <summary>
        /// Not marked for the savegame, unlike the fields above.
        /// </summary>
        public PathfinderAnalysisFrame[] analysisData { get; private set; }

        /// <summary>
        /// Created in Initialize, so SearchFinished and WaitForReady both need Initialize to have
        /// run first.
        /// </summary>
        ManualResetEvent readyEvent;
        public PathPostProcessDelegate postProcessDelegate { get; private set; }

        public Path()
        {
            tiles = new List<int>();
            pathPostProcessed = new List<Vector3>();
        }

        /// <summary>
        /// Clears wasFound only; tiles, cost and isReady keep their values.
        /// </summary>
        public void ForceInvalidation()
        {
            _wasFound = false;
        }

        public void Initialize(int start, int target, PathPostProcessDelegate postProcessDelegate)
        {
            this.start = start;
            this.target = target;
            this.cost = 0;
            this.isReady = false;
            this.wasFound = false;

            readyEvent = new ManualResetEvent(false);

            this.postProcessDelegate = postProcessDelegate;

            _isActive = true;
        }

        /// <summary>
        /// Appends to tiles rather than replacing them, so the lists need Reset before the path is
        /// reused. When path is null, tiles are left untouched and wasFound becomes false.
        /// </summary>
        public void SearchFinished(IEnumerable<int> path, int cost, PathfinderAnalysisFrame[] analysisData = null)
        {
            if (!_isActive)
            {
                Debug.LogError("Trying to set data to an inactive path");
                return;
            }

            wasFound = path != null;
            
            if(wasFound)
                this.tiles.AddRange(path);

            this.cost = cost;
            
            this.analysisData = analysisData;

            // Runs on the searching thread before isReady is set, so a reader that sees isReady
            // also sees the processed points.
            if (postProcessDelegate != null)
                postProcessDelegate(tiles, pathPostProcessed);

            isReady = true;

            readyEvent.Set();
        }

        public void Reset()
        {
            _isActive = false;
            tiles.Clear();
            pathPostProcessed.Clear();
        }

        /// <summary>
        /// A timeout of -1 waits with no limit. Any other value is passed as milliseconds, and the
        /// method returns after that time even if the search has not finished.
        /// </summary>
        public void WaitForReady(int timeout = -1)
        {
            if (timeout == -1)
                readyEvent.WaitOne();
            else
                readyEvent.WaitOne(timeout);
        }
    }
}
