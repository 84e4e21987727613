/*
 * Acts as a singleton front for the pollution simulation, forwarding every call to a swappable
 * PollutionStrategyBase. Tile indices are converted to grid coordinates in pooled lists first.
 * Before the world is ready, queries return 0 or null and registrations are dropped. On world
 * ready it hooks time and event callbacks, starts the strategy and raises initialized. It then
 * waits for the settlements' initial build to finish the strategy's late setup, pushes every tile
 * and simulates warm-up days. Each day start runs cleaning passes and then pollution passes, and
 * each day end pushes the traffic heatmap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;

namespace ProjectAutomata
{
    public class PollutionManager : ManagerBehaviour<PollutionManager>, ILateWorldReadyListener, IWorldReadyListener
    {
        /// <summary>
        /// The number of days of cleaning and of pollution simulated once when a new game starts,
        /// before play begins.
        /// </summary>
        public int initialCleanSimulationIterations = 256;
        public int initialPollutionSimulationIterations = 256;
        /// <summary>
        /// Passes per day start; by default six cleaning passes run before each single pollution
        /// pass.
        /// </summary>
        public int cleanIterations = 6;
        public int pollutionIterations = 1;
        /// <summary>
        /// Bit flags: ALL is GROUND | WATER (3), so cleaners can combine them with |=.
        /// </summary>
        [System.Serializable]
        [Flags]
        public enum Terrain
        {
            GROUND = 1,
            WATER = 2,
            ALL = 3
        }
        /// <summary>
        /// Must be assigned; every forwarded call goes through it.
        /// </summary>
        public PollutionStrategyBase pollutionStrategy;

        public NativeArray<Color32> nativeData => pollutionStrategy.nativeData;
        public bool isInitialized { get; private set; }
        public event Action initialized;

        /// <summary>
        /// The strategy is ready before isInitialized flips and before initialized fires, so
        /// listeners can register cleaners and polluters right away.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            Player.humanPlayer.modifiers.onEventEffectApplied += OnEventEffectApplied;
            ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += UpdateTrafficData;

            pollutionStrategy.OnWorldBecameReady(isLoadedFromSavegame);
            isInitialized = true;

            initialized?.Invoke();
            // The strategy's late setup waits until settlements finish their initial build.
            ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += OnSettlementInitialBuildComplete;
        }

        private void OnSettlementInitialBuildComplete(bool isLoadedFromSavegame)
        {
            pollutionStrategy.OnWorldLateBecameReady(isLoadedFromSavegame);
            // Sends every tile with the ALL mask so the strategy reads the full world state before
            // simulating.
            for (var i = 0; i < World.SizeIndex; i++)
            {
                pollutionStrategy.OnWorldTileUpdated(i, WorldUpdateMask.ALL);
            }
            if (!isLoadedFromSavegame)
            {
                // initial updates
                var cleaningDura = initialCleanSimulationIterations;
                var pollDura = initialPollutionSimulationIterations;
                // On a new game, all cleaning days run before any pollution day. They use
                // successive dates from today, so 256 iterations cover today through today+255.
                for (var i = 0; i < cleaningDura; i++)
                    UpdateCleaning(ManagerBehaviour<TimeManager>.instance.today.AddDays(i));
                for (var i = 0; i < pollDura; i++)
                    UpdatePollution(ManagerBehaviour<TimeManager>.instance.today.AddDays(i));
            }
            else
            {
                // A loaded game already holds simulated state, so only one pass of each runs.
                UpdateCleaning(ManagerBehaviour<TimeManager>.instance.today);
                UpdatePollution(ManagerBehaviour<TimeManager>.instance.today);
            }
            // Incremental tile changes are forwarded only from here on, after the full initial
            // pass.
            ManagerBehaviour<World>.instance.onWorldTileUpdated += OnWorldTileUpdated;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
        }

        private void OnEventEffectApplied(WorldEventEffectType type, Region region, IActor actor)
        {
            pollutionStrategy.OnEventEffectApplied(type, region);
        }

        private void OnWorldTileUpdated(int index, WorldUpdateMask mask)
        {
            pollutionStrategy.OnWorldTileUpdated(index, mask);
        }

        public float GetPollution(int tile)
        {
            // Out-of-range indices are clamped to the first or last tile, so -5 reads tile 0.
            var c = Tile.GetCoordinates(Mathf.Clamp(tile, 0, World.SizeIndex - 1));
            return GetPollution(c.x, c.y);
        }

        public float GetPollution(int x, int y)
        {
            if (!isInitialized)
                return 0;
            return pollutionStrategy.GetPollution(x, y);
        }
        public Texture AsTexture()
        {
            if (!isInitialized)
                return null;
            return pollutionStrategy.GetTexture();
        }

        public void RegisterPolluter(List<int> affectedTiles, float rate)
        {
            if (!isInitialized) return;
            // The pooled list is returned right after the call, so the strategy must copy what it
            // needs and not keep the list.
            var coords = GetCoords(affectedTiles);
            pollutionStrategy.RegisterPolluter(coords, rate);
            ListPool<Vector2Int>.Return(coords);
        }

        public void RegisterCleaner(List<int> affectedTiles, float spread, float rate, Terrain terrain)
        {
            if (!isInitialized)
                return;
            var coords = GetCoords(affectedTiles);
            pollutionStrategy.RegisterCleaner(coords, spread, rate, terrain);
            ListPool<Vector2Int>.Return(coords);
        }

        public void RegisterCleanerSingleTile(int tile, float amount)
        {
            if (!isInitialized) return;
            pollutionStrategy.RegisterCleanerSingleTile(Tile.GetCoordinatesVector(tile), amount);
        }

        public void RemovePolluter(List<int> affectedTiles)
        {
            if (!isInitialized) return;
            var coords = GetCoords(affectedTiles);
            pollutionStrategy.RemovePolluter(coords);
            ListPool<Vector2Int>.Return(coords);
        }
        public void RemoveCleaner(List<int> affectedTiles, float amount, Terrain terrain)
        {
            if (!isInitialized)
                return;
            var coords = GetCoords(affectedTiles);
            pollutionStrategy.RemoveCleaner(coords, amount, terrain);
            ListPool<Vector2Int>.Return(coords);
        }
        public void RemoveCleanerSingleTile(int tile, float amount)
        {
            if (!isInitialized) return;
            pollutionStrategy.RemoveOneTileCleaner(Tile.GetCoordinatesVector(tile), amount);
        }

        public void SetTrafficData(NativeArray<float> trafficData)
        {
            if (!isInitialized) return;
            pollutionStrategy.SetTrafficData(trafficData);
        }

        public void UpdateCleaning(GameDate gd)
        {
            if (!isInitialized)
                return;
            pollutionStrategy.UpdateCleaning(gd);
        }

        public void UpdatePollution(GameDate gd)
        {
            if (!isInitialized)
                return;
            pollutionStrategy.UpdatePollution(gd);
        }

        /// <summary>
        /// Runs cleaning before pollution, each the configured number of times, all with the same
        /// date.
        /// </summary>
        private void OnDayStart(GameDate gd)
        {
            for (int i = 0; i < cleanIterations; i++)
            {
                UpdateCleaning(gd);
            }
            for (int i = 0; i < pollutionIterations; i++)
            {
                UpdatePollution(gd);
            }
        }

        /// <summary>
        /// Fires at each day end and pushes TrafficHeatmapManager's current heatmap to the
        /// strategy.
        /// </summary>
        private void UpdateTrafficData(GameDate gd)
        {
            SetTrafficData(ManagerBehaviour<TrafficHeatmapManager>.instance.heatmapData);
        }

        /// <summary>
        /// Rents a pooled list when none is given. Coordinates are appended, so existing entries
        /// are kept, and the caller returns the list to the pool.
        /// </summary>
        private List<Vector2Int> GetCoords(List<int> tiles, List<Vector2Int> preAlloc = null)
        {
            ListPool<Vector2Int>.GetIfNull(ref preAlloc);
            foreach (var tile in tiles)
            {
                preAlloc.Add(Tile.GetCoordinatesVector(tile));
            }
            return preAlloc;
        }

        /// <summary>
        /// Each unsubscribe first checks that the other object still exists, since it may already
        /// be gone during teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            pollutionStrategy.Cleanup();
            if (ManagerBehaviour<World>.instance)
                ManagerBehaviour<World>.instance.onWorldTileUpdated -= OnWorldTileUpdated;
            if (Player.humanPlayer)
                Player.humanPlayer.modifiers.onEventEffectApplied -= OnEventEffectApplied;
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= UpdateTrafficData;
            }

            if (ManagerBehaviour<SettlementManager>.instance)
            {
                ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= OnSettlementInitialBuildComplete;
            }
        }
    }
}
