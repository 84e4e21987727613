/*
 * Moves a train's lead vehicle along a rail waypoint path and places each wagon behind it after
 * every movement step. On each change of tile it rasterizes the lead and wagon positions into the
 * set of occupied tiles. It also finds the next different tile ahead on the path, which it exposes
 * through ITrafficAgentMover. _tileDistanceTravelled grows with every update and is zeroed on each
 * new tile. progress divides it by _distanceToTheNextTile, which InitializeMovement sets first and
 * later tile changes refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    [RequireComponent(typeof(TrainVehicle))]
    public class TrainMover : WaypointMover, ITrafficAgentMover
    {
        private List<int> _occupiedTiles = new List<int>();
        /// <summary>
        /// -1 when no tile ahead could be found.
        /// </summary>
        private int _frontTile;
        [SavegameSerialized]
        private float _distanceToTheNextTile = 1;
        [SavegameSerialized]
        private float _tileDistanceTravelled = 0;

        public TrainVehicle trainVehicle => vehicle as TrainVehicle;

        ConnectivityNetwork ITrafficAgentMover.network => this.networkManager as ConnectivityNetwork;
        Vehicle ITrafficAgentMover.vehicle => vehicle;

        public override float progress {
            get {
                if (tilePath == null || tilePath.Count == 0) {
                    return 0f;
                }
                float f = _tileDistanceTravelled / _distanceToTheNextTile;
                if (f > 1f) f = 1f;
                // Whole tiles moved plus the fraction of the current tile. For 10 tiles, 3 moved
                // and 0.5 of a tile of length 1 travelled, the result is 0.3 + 0.05 = 0.35.
                // Clamping f keeps the value from running past the next tile's share.
                return tilesMovedCount / (float)tilesInPath + f / tilesInPath;
            }
        }
        
        public List<int> GetOccupiedTiles() => _occupiedTiles;

        public int GetTileInFrontOfMover() => _frontTile;


        protected override void ResetState()
        {
            // Holds _updateLock so that a concurrent update using the same lock cannot see base
            // state reset while the tile counter is still old.
            lock(_updateLock)
            {
                base.ResetState();
                _tileDistanceTravelled = 0;
            }
        }

        protected override void OnAfterMovementUpdate()
        {
            base.OnAfterMovementUpdate();
            var wagons = trainVehicle.wagons;
            // A running offset behind the lead anchor. Each wagon's centre sits one front-anchor
            // distance further back, and the next wagon starts after its back anchor. With anchor
            // 2 and wagons of 1.5 front and 1.5 back, wagon 0 sits at 3.5 and wagon 1 at 6.5.
            float wagonDistance = trainVehicle.anchorToCenterDistance;
            for(int i = 0; i < wagons.count; i ++)
            {
                TrainWagon wagon = wagons[i];
                wagonDistance += wagon.frontAnchorToCenterDistance;
                wagon.ParallelFixedUpdate(this.waypointPath, this.aax, this.waypointProgress, wagonDistance);
                wagonDistance += wagon.backAnchorToCenterDistance;
            }
            
            // Distance this step, added to the tile counter that OnMovedToNewTile zeroes.
            float distanceTravelled = _currentMovementSpeed * _movementManager.deltaTime;
            _tileDistanceTravelled += distanceTravelled;
        }

        protected override void OnMovedToNewTile(int lastTile, byte lastLayer, int newTile, byte newLayer) {
            base.OnMovedToNewTile(lastTile, lastLayer, newTile, newLayer);
            
            _tileDistanceTravelled = 0;

            UpdateDistanceToNextTile();
            
            _occupiedTiles.Clear();
            var wagons = trainVehicle.wagons;
            int cnt = wagons.count;
            List<Vector3> points = ListPool<Vector3>.Get();
            points.Add(position);
            for (int i = 0; i < cnt; i++)
            {
                points.Add(wagons[i].position);
            }
            // Occupancy is rebuilt from scratch from the lead and every wagon position on each
            // tile change.
            PathHelper.Rasterize(points, _occupiedTiles);
            ListPool<Vector3>.Return(points);

            int currentTile = newTile;
            int segmentIndex = this.aax;
            int loopPanic = 0;
            // Reads segments from the current one forward until a segment ends on a tile other
            // than newTile. That tile becomes the front tile.
            while (newTile == currentTile)
            {
                if (!waypointPath.ReadSegmentInfo(segmentIndex, out Vector3 _, out Vector3 nextPosition, out Quaternion startOrientation, out Quaternion endOrientation, out float _))
                {
                    break;
                }
                currentTile = Tile.GetIndex(nextPosition);
                segmentIndex++;
                loopPanic ++;
                
                // Caps the scan at 50 segments so a long stretch within one tile cannot stall the
                // update.
                if (loopPanic > 50) {
                    Debug.LogError("Front tile getter on train mover ended due to loop panic!");
                    break;
                }
            }

            // If the path ran out or the cap was hit while still on newTile, -1 marks that no
            // front tile is known.
            _frontTile = currentTile == newTile ? -1 : currentTile;
        }

        private void UpdateDistanceToNextTile()
        {
            if (this.tilePath.Count > this.tilesMovedCount + 1)
            {
                // Length of the step from the current path tile to the next one, used as the
                // denominator of progress.
                _distanceToTheNextTile = Tile.Distance(this.tilePath[this.tilesMovedCount], this.tilePath[this.tilesMovedCount + 1]);
            }
            else
            {
                // At the last tile there is no next step, so 1 keeps the division defined.
                _distanceToTheNextTile = 1;
            }
        }

        public override void SyncUpdate()
        {
            base.SyncUpdate();
            var wagons = trainVehicle.wagons;
            int cnt = wagons.count;
            // Wagons are synced after the lead so they use the same frame's state.
            for (int i = 0; i < cnt; i++)
            {
                wagons[i].SyncUpdate();
            }
        }

        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath) {
            List<PathHelper.WaypointTileData> tempData = ListPool<PathHelper.WaypointTileData>.Get();
            List<Vector3> unOptimizedPath = ListPool<Vector3>.Get();
            
            PathHelper.GenerateWaypointData(path, this.networkManager as ConnectivityNetwork, tunnelBridgeModule, null, tempData);
            PathHelper.GeneratePositions(tempData, unOptimizedPath);
            // The tile data is returned as soon as positions are generated, because only the
            // positions are used after this.
            ListPool<PathHelper.WaypointTileData>.Return(tempData);
            PathHelper.InsertTurningWaypoint(unOptimizedPath, 0.05f, true);
            PathHelper.MergeClumps(unOptimizedPath, null, 0.01f);
            
            for (int i = 0; i < unOptimizedPath.Count; i++) {
                // Orientations are placeholders here. ComputeOrientations fills them from the
                // positions right after.
                waypointPath.Add(unOptimizedPath[i], default(Quaternion));
            }
            waypointPath.ComputeOrientations(false);

            // Sets the first step length so progress is valid before any tile change.
            UpdateDistanceToNextTile();
            
            ListPool<Vector3>.Return(unOptimizedPath);
        }

        public override void OnDrawGizmosSelected()
        {
            UnityEngine.Gizmos.color= Color.red;
            // Red marker above the front tile, for inspecting the traffic lookahead in the editor.
            Gizmos.DrawCube(World.Pos(GetTileInFrontOfMover()) + Vector3.up, new Vector3(1f, 0.1f, 1f));
            UnityEngine.Gizmos.color= Color.white;
            base.OnDrawGizmosSelected();
        }
    }
}
