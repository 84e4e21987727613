/*
 * Flies an aircraft from a start point to a target airfield over a fixed six-point route: its
 * start, a point straight above it, a cruise point above the start, a cruise point above the
 * target, a point above the target and the target itself. SetPathInformation must run before
 * InitializeMovement, because the route is built from the airfields it stores, and targetAirfield
 * is dereferenced without a null check. ParallelFixedUpdate holds the aircraft still until
 * takeoffTime has passed. ResetState zeroes that timer again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AircraftMover : WaypointMover
    {
        /// <summary>
        /// Shared by every aircraft, so cruise heights come from one random sequence.
        /// </summary>
        protected static System.Random _vehicleRandom = new System.Random();

        public RangedFloat flightHeight = new RangedFloat(5f, 5f);
        public float takeoffTime = 0f;
        public float takeoffTurnHeight = 1.5f;

        [SavegameSerialized] protected Building origin;
        [SavegameSerialized] protected Building target;
        [SavegameSerialized] protected Airfield originAirfield;
        [SavegameSerialized] protected Airfield targetAirfield;
        /// <summary>
        /// Saved with the game, so a half-finished takeoff wait resumes after loading.
        /// </summary>
        [SavegameSerialized] protected float _takeoffTimePassed = 0;

        public int waypointIndex => aax;

        public int waypointCount => waypointPath?.count ?? 0;

        /// <summary>
        /// Straight-line tile distance from the first to the last path tile, rounded. It ignores
        /// the route's shape and altitude.
        /// </summary>
        public override int distance => Mathf.RoundToInt(Tile.Distance(tilePath[0], tilePath[tilePath.Count - 1]));

        public override float progress
        {
            get
            {
                if (tilePath == null || tilePath.Count == 0)
                {
                    return 0;
                }

                // Heights are zeroed so that climbing and descending add nothing. For example, 30
                // units flown horizontally on a distance of 60 gives 0.5.
                Vector3 startPosFlat = Tile.GetPosition(tilePath[0]);
                Vector3 posFlat = position;
                startPosFlat.y = 0;
                posFlat.y = 0;
                return Vector3.Distance(posFlat, startPosFlat) / distance;
            }
        }

        public override void ParallelFixedUpdate()
        {
            // Movement waits here until the timer reaches takeoffTime. With takeoffTime 0 it moves
            // on the first update.
            if (_takeoffTimePassed < takeoffTime)
            {
                _takeoffTimePassed += _movementManager.deltaTime;
                return;
            }
            base.ParallelFixedUpdate();
        }

        private void OnDisable () => OnMovementStop();

        public void SetPathInformation(Building origin, Building target, bool suppressTakeOffPrepare = false)
        {
            this.origin = origin;
            this.target = target;
            originAirfield = Utils.IsNull(origin) ? null : origin.GetComponent<Airfield>();
            targetAirfield = target.GetComponent<Airfield>();
            // Marks the wait as already over, so the aircraft leaves at once.
            if (suppressTakeOffPrepare) _takeoffTimePassed = takeoffTime;
        }

        protected override void ResetState()
        {
            base.ResetState();
            _takeoffTimePassed = 0f;
        }

        protected override void InitializeMovement(WaypointPath waypointPath, List<int> path, ReadOnlyList<Vector3> leavingPath, ReadOnlyList<Vector3> parkingPath) {
            // True when the flight does not start at the fleet's own building, which puts it in
            // the upper half of the height range.
            bool isReturning = origin != vehicle.fleet.building;
            float heightDiff = flightHeight.maxValue - flightHeight.minValue;
            // Outbound flights pick from the lower half of the range and return flights from the
            // upper half. For min 5 and max 9, outbound gives 5 to 7 and returning gives 7 to 9,
            // so the two directions are kept apart.
            float randomHeight = flightHeight.minValue + (float)_vehicleRandom.NextDouble() * heightDiff * 0.5f;
            if (isReturning) randomHeight += heightDiff * 0.5f;

            List<Vector3> rawPath = ListPool<Vector3>.Get();
            List<Quaternion> rawOrientations = ListPool<Quaternion>.Get();

            if (Utils.IsNull(originAirfield)) {
                rawPath.Add(position);
                rawOrientations.Add(this.rotation);
            } else {
                rawPath.Add(originAirfield.originPos);
                rawOrientations.Add(originAirfield.originOrientation);
            }
            // Straight climb above the start that keeps the current rotation, so the aircraft only
            // turns once it is clear of the ground.
            rawPath.Add(rawPath[0] + Vector3.up * takeoffTurnHeight);
            rawOrientations.Add(this.rotation);

            // The heading is flattened so the aircraft flies level toward the target and does not
            // pitch.
            Vector3 targetDir = targetAirfield.originPos - rawPath[0];
            targetDir.y = 0f;
            targetDir.Normalize();
            Quaternion flightOrientation = Quaternion.LookRotation(targetDir);

            rawPath.Add((PathHelper.RaycastHeight(rawPath[0], null)) + Vector3.up * randomHeight);
            rawOrientations.Add(flightOrientation);

            rawPath.Add((PathHelper.RaycastHeight(targetAirfield.originPos, null)) + Vector3.up * randomHeight);
            rawOrientations.Add(flightOrientation);

            rawPath.Add(targetAirfield.originPos + Vector3.up * takeoffTurnHeight);
            rawOrientations.Add(flightOrientation);

            rawPath.Add(targetAirfield.originPos);
            rawOrientations.Add(targetAirfield.originOrientation);

            // Positions and orientations are paired by index. The copy loop needs rawOrientations
            // to hold at least as many entries as rawPath after merging.
            PathHelper.MergeClumps(rawPath, rawOrientations, 0.5f, 1f);

            for (int i = 0; i < rawPath.Count; i++) {
                waypointPath.Add(rawPath[i], rawOrientations[i]);
            }

            // The pooled lists are returned only after their contents are copied into
            // waypointPath, so they must not be used after this point.
            ListPool<Vector3>.Return(rawPath);
            ListPool<Quaternion>.Return(rawOrientations);
        }
    }
}
