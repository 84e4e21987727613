using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// Used for managing settlements.
    /// </summary>
    [SavegameManagerObject(queue = ManagerQueue.AFTER_WORLD)]
    public class SettlementManager : ManagerBehaviour<SettlementManager>, ILateWorldReadyListener
    {
        #region Fields
        /// <summary>
        /// All settlements in this map.
        /// </summary>
        public List<SettlementBase> settlements { get; } = new List<SettlementBase>();

        /// <summary>
        /// Config reference of settlements in this map..
        /// </summary>
        [SerializeField]
        private SettlementConfig _config;
        /// <summary>
        /// Whether settlement production (factories and extraction) is enabled.
        /// </summary>
        [SavegameSerialized]
        private bool _productionEnabled = false;

        // UrbanArea stored until a savegame load happens (in ModifiableRoad).
        private NBitDataMap _urbanArea;

        /// <summary>
        /// Debug switch; PerformInitialBuild resets it to false before reading it.
        /// </summary>
        public bool debugDisableInitialBuild;
        #endregion Fields

        #region Properties
        public SettlementConfig config { get { return _config; } }

        /// <summary>
        /// Returns number of settlements in the world.
        /// </summary>
        public int settlementCount { get { return settlements.Count; } }

        /// <summary>
        /// Whether or not settlement production is enabled. If false, no production, extraction or export/import can happen.
        /// </summary>
        public bool productionEnabled {
            get { return _productionEnabled; }
            set { _productionEnabled = value; }
        }
        #endregion Properties

        #region Fields
        /// <summary>
        /// Whether or not initial build of settlements should occur.
        /// </summary>
        private bool performInitialBuild
        {
            get
            {
                // Initial build is not performed in a few cases.
                return !ManagerBehaviour<TutorialManager>.instance.isTutorialActive &&
                        !(ManagerBehaviour<ScenarioManager>.instance.hasScenario && !ManagerBehaviour<ScenarioManager>.instance.isEditing) && // Dont run for scenarios
                        !GameVersion.Get().demo; // Dont run on demo.
            }
        }
        #endregion Fields

        #region Public API
        /// <summary>
        /// Event for when we perform the initial build of the settlements.
        /// </summary>
        public event Action<bool> initialBuildCompleted;

        /// <summary>
        /// Creates a new settlement.
        /// </summary>
        /// <param name="settlementName">Name of the settlement.</param>
        /// <param name="settlementType">Type of the settlement.</param>
        /// <param name="population">Population of the settlement.</param>
        /// <param name="region">Region to base settlement off.</param>
        /// <returns>The new settlement instance.</returns>
        public SettlementBase CreateSettlement(string settlementName, SettlementType settlementType, int population, Region region, SettlementConfig config)
        {
            // Verify arguments.
            if (string.IsNullOrEmpty(settlementName))
            {
                // Empty names are rejected along with null ones.
                throw new ArgumentNullException(nameof(settlementName));
            }
            if (!settlementType)
            {
                throw new ArgumentNullException(nameof(settlementType));
            }
            if(population <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(population));
            }
            if (!region)
            {
                throw new ArgumentNullException(nameof(region));
            }
            if(config == null)
            {
                // A missing config is allowed; the manager's own config is used instead.
                Debug.LogWarningFormat("Could not find config that supports settlement type {0}, reverting to global", settlementType.name);
            }

            int uniqueActorId = ManagerBehaviour<ActorManager>.instance.GetUniqueActorId();

            // The prefab always comes from the manager's config, even when a per-type config is
            // passed.
            SettlementBase newSettlement = SettlementBase.Create(this.config.settlementPrefab, uniqueActorId);
            newSettlement.Initialize(settlementName, settlementType, population, region, config ?? _config);
            return newSettlement;
        }
        #endregion Public API


    #region Urban area
        /// <summary>
        /// Returns whether <paramref name="tile"/> is within an urban area.
        /// </summary>
        /// <remarks>
        /// Relies on the tiles being set at map generation and then per savegame by this class' own <see cref="OnLateWorldBecameReady"/> here.
        /// </remarks>
        /// <param name="tile">The tile index to check.</param>
        /// <returns><see langword="true"/> if <paramref name="tile"/> is in an urban area, otherwise <see langword="false"/>.</returns>
        public bool IsUrbanArea(int tile)
        {
            // Before the bitmap exists every tile counts as non-urban.
            return _urbanArea?.Get(tile, 0) ?? false;
        }
    #endregion Urban area

        #region Internal API

        /// <summary>
        /// Addes the given settlement to the manager.
        /// </summary>
        /// <param name="settlement">Settlement to add.</param>
        public void Add(SettlementBase settlement)
        {
            if (!settlement)
            {
                throw new ArgumentNullException(nameof(settlement));
            }

            settlements.Add(settlement);
        }
        #endregion Internal API

        #region ILateWorldReadyListener Impl
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // The bitmap is rebuilt from settlement centres on every world start, both new and
            // loaded, since it is not saved.
            InitializeUrbanAreaBitmap();

            if (!isLoadedFromSavegame)
            {
                PerformInitialBuild();
            }
            // Raised for loaded games too, with the flag telling listeners which case occurred.
            initialBuildCompleted?.Invoke(isLoadedFromSavegame);
        }
        #endregion ILateWorldReadyListener Impl

        #region Internal Methods
        /// <summary>
        /// Initializes the urban area bitmap.
        /// </summary>
        private void InitializeUrbanAreaBitmap()
        {
            ConnectivityNetworkLayer roadRealityLayer = ConnectivityNetworks.Road.realityLayer;
            _urbanArea = new NBitDataMap(1);
            foreach (SettlementBase settlement in settlements)
            {
                Int2 center = Tile.GetCoordinates(settlement.region.center);
                int rLimit = settlement.config.urbanArea.urbanAreaRadius;
                int rLimitSq = rLimit * rLimit;
                // Scans the square around the centre and keeps tiles strictly inside the circle;
                // radius 3 keeps tiles with squared distance under 9.
                for (int i = -1 * rLimit; i <= rLimit; i++)
                {
                    for (int j = -1 * rLimit; j <= rLimit; j++)
                    {
                        int index = Tile.GetIndex(center.x + i, center.y + j);
                        // Tiles past the map edge are skipped, so towns near the border get a
                        // clipped area.
                        if (Tile.IsValid(index))
                        {
                            if (Tile.DistanceSq(index, settlement.region.center) < rLimitSq)
                            {
                                _urbanArea.Set(index, 0, true);
                                try {
                                    // A failing road tile update is logged and skipped so the rest
                                    // of the area is still marked.
                                    roadRealityLayer.UpdateTile(index, true);
                                } catch (Exception e) {
                                    Debug.LogError($"Exception thrown while updating tile in urban area init! Tile: {index}.");
                                    Debug.LogException(e);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs initial build of buildings within settlements.
        /// </summary>
        private void PerformInitialBuild()
        {
            var sw = new Stopwatch();

            debugDisableInitialBuild = false;
            if (performInitialBuild && !debugDisableInitialBuild)
            {

                sw.Start();
                // Initial build.
                foreach (SettlementBase settlement in settlements)
                {
                    settlement.PerformInitialBuild(forced: true);
                }
                sw.Stop();

                Debug.Log($"Initial build of settlements took {sw.Elapsed.TotalSeconds:0.000} seconds.");

            }

            // The post-initial build always runs, even when the initial build was skipped.
            sw.Restart();
            foreach (SettlementBase settlement in settlements)
            {
                settlement.PerformPostInitialBuild();
            }
            sw.Stop();
            Debug.Log($"Post initial build took {sw.Elapsed.TotalSeconds:0.000} seconds.");
        }
        #endregion Internal Methods
    }
}
