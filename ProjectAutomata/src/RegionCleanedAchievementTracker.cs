using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// This is not a pollution anachrements, 
    /// but one which verifies that there's a region which has no dirty tiles left.
    /// </summary>
    public class RegionCleanedAchievementTracker : MonoBehaviour, IWorldReadyListener {

        public float pollutionThreshold;
        public Stat stat;
        private bool _trackingEnabled;
        private List<Region> _regions;
        private int _nextRegionIndex;

        private void OnDestroy() {
            if (_trackingEnabled && ManagerBehaviour<TimeManager>.instance != null) {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        private void OnDayEnd(GameDate date) {
            try {
                Region nextRegion = _regions[_nextRegionIndex];
                if (IsRegionClean(nextRegion)) {
                    stat.SetValue(1);
                    _trackingEnabled = false;
                    ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
                }

                _nextRegionIndex = (_nextRegionIndex + 1) % _regions.Count;
            } catch (Exception) {
#if DEBUG
                Debug.LogError("An exception ocurred while this achievement checked for clean regions.");
#endif
            }
        }

        private bool IsRegionClean(Region region) {
            PollutionManager pollutionManager = ManagerBehaviour<PollutionManager>.instance;
            long dirtyCount = 0;
            Parallel.For(region.tiles.count, 1024, (fromTile, count) => {
                for (int i = fromTile; i < count; ++i) {
                    if (Interlocked.Read(ref dirtyCount) > 0) return;
                    int tile = region.tiles[i];
                    float pollution = pollutionManager.GetPollution(tile);
                    if (pollution > pollutionThreshold) {
                        Interlocked.Increment(ref dirtyCount);
                        return;
                    }
                }
            });
            return Interlocked.Read(ref dirtyCount) <= 0;
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            // The pollution system disables the GlobalMap layer (through class ListeningEnabledMap : SpatialMap),
            // Which means the game breaks when trying to calculate the pollution for a specific tile
            // So, this tracker must be disabled when the layer's disabled
            _trackingEnabled = stat.IsSupportedByActiveGameModule();
            if (_trackingEnabled) {
                _regions = new List<Region>(ManagerBehaviour<RegionManager>.instance.regions);
                ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            }
        }
    }
}
