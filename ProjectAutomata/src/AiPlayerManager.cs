/*
 * Creates, tracks and removes the AI opponents of a game and passes time on to their runner. On
 * world ready it spawns players for a new game or reuses saved ones, initializes each, and sets up
 * the AiPlayerRunner with a scheduling strategy. Each day the runner picks a player to take a
 * turn, and each frame, while the scenario allows it, the runner ticks all players. Starting
 * regions are handed out only once the human headquarters exists, from a shuffled list of free
 * regions. When an AI actor is deregistered, its world objects are demolished and it leaves both
 * this list and the runner.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Manages AI players.
    /// </summary>
    [SavegameManagerObject]
    public class AiPlayerManager : ManagerBehaviour<AiPlayerManager>, IWorldReadyListener, ILateWorldReadyListener
    {
        public AiPlayerNameList defaultNameList;

        public AiSchedulingStrategy schedulingStrategy;

        /// <summary>
        /// The list of AI players on the game map.
        /// </summary>
        public ReadOnlyList<AiPlayer> aiPlayers => new ReadOnlyList<AiPlayer>(_aiPlayers);

        /// <summary>
        /// Saved list of live AI players. The runner keeps its own copy, so RemovePlayer updates
        /// both.
        /// </summary>
        [SavegameSerialized] private List<AiPlayer> _aiPlayers = new List<AiPlayer>();

        [SavegameSerialized] private AiPlayerRunner _runner;

        /// <summary>
        /// The name pools are not saved; GetRandomName refills them on demand.
        /// </summary>
        private List<string> _aiPlayerNames = new List<string>();

        private List<string> _aiPlayerNameSuffixes = new List<string>();

        /// <summary>
        /// Reused buffer that GetValidAiRegions refills each time it is needed.
        /// </summary>
        [SavegameSerialized] private List<Region> _validAiRegions = new List<Region>();

        /// <summary>
        /// Set in OnLateWorldBecameReady; Update does nothing before that.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Example: 6 regions and a requested aiCount of 8 give 5 AI players.
        /// </summary>
        public int aiPlayerCount =>
            Mathf.Min(
                ManagerBehaviour<RegionManager>.instance.regionCount - 1, // -1 for human player
                ManagerBehaviour<GameParametersManager>.instance.world.aiCount); // desired number of players

        private static void DemolishEverythingOnwedByPlayer(AiPlayer player)
        {
            // in some scenario such as with a scenario that has an AI pre-spawned at the beginning and that AI is then killed
            // we just have pre-existing permits left standing around in the world - these would block bunch of areas and
            // prevent the human players from building
            // To counteract that, we destroy all permits which are owned by the lost player.

            foreach (var connectivityNetwork in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                var connectivityNetworkLayer = connectivityNetwork.realityLayer;

                // enumerate over a copy, as the connectivityNetworkLayer tiles are being mutated in the loop
                foreach (int connectivityTile in
                    new List<int>(connectivityNetworkLayer.GetAllTiles()))
                {
                    var owner = connectivityNetworkLayer.GetOwner(connectivityTile);
                    // A tile is removed when it has no owner, or when its owner allows this
                    // player's demolition.
                    if (owner == null || owner.CanDemolishNetwork(player, connectivityNetwork, connectivityTile))
                    {
                        connectivityNetworkLayer.Remove(connectivityTile);
                    }
                }
            }

            // Non-module buildings are gathered first and demolished afterwards, so OnDemolish
            // runs only after the loop over player.buildings has finished; modules are skipped
            // here.
            var destroyedBuildings = new List<IDemolishable>();
            foreach (var building in player.buildings)
            {
                if (!building.isModule)
                {
                    destroyedBuildings.Add(building);
                }
            }

            destroyedBuildings.ForEach(d => d.OnDemolish(player));
        }

        public void RemovePlayer(AiPlayer player)
        {
            // Demolition runs while the player is still in both lists.
            DemolishEverythingOnwedByPlayer(player);

            _aiPlayers.Remove(player);
            _runner.Remove(player);
            player.GetComponent<ActorPlacementFinder>()?.Stop();


            var hasNoAiPlayers = _aiPlayers.Count == 0; //if all the players died and we can't create new ones 
            // When the last AI is gone and the scenario forbids new ones, unsubscribing and
            // disabling the component stop both daily turns and per-frame Update.
            if (hasNoAiPlayers && !ManagerBehaviour<ScenarioManager>.instance.CanCreateAiPlayers())
            {
                ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
                enabled = false;
            }
        }

        public void SpawnPlayer()
        {
            if (!ManagerBehaviour<ScenarioManager>.instance.CanCreateAiPlayers())
            {
                Debug.LogError($"Cannot create new AI player");
                return;
            }

            var defs = GameData.instance.GetAssets<AiPlayer>();
            var playerPrefab = defs.RandomItem(false);

            var playerPersDefs = GameData.instance.GetAssets<AiPlayerPersonality>();
            var personality = playerPersDefs.RandomItem(false);

            var playerColors = GameData
                .instance.GetAssets<PlayerColors>().First().colors;
            var availableColors = new List<Color>(playerColors);
            // The human player's color and colors already used by AIs are removed; if nothing is
            // left, the full palette, including the human's color, is used again.
            availableColors.RemoveAt(GameOptions.playerColorIndex);
            availableColors.RemoveAll(c => _aiPlayers.Any(p => p.color == c));
            if (availableColors.Count == 0)
            {
                availableColors = new List<Color>(playerColors);
            }

            availableColors.Shuffle();
            var color = availableColors.RandomItem(false);

            // CreatePlayer already adds the player and calls OnWorldBecameReady; the calls below
            // repeat the rest of the startup sequence for a player created mid-game.
            var aiPlayer = CreatePlayer(playerPrefab, personality, color);

            aiPlayer.Initialize(false);
            aiPlayer.techTree.Initialize(false);
            aiPlayer.GetComponents<ILateWorldReadyListener>().ForEach(c => c.OnLateWorldBecameReady(false));
        }

        private void SpawnPlayers(int playerCount)
        {
            var playerPrefabs = GameData.instance.GetAssets<AiPlayer>();
            var playerPersDefs = GameData.instance.GetAssets<AiPlayerPersonality>();
            var playerColors = GameData
                .instance.GetAssets<PlayerColors>().First().colors.ToList();
            playerColors.RemoveAt(GameOptions.playerColorIndex);
            playerColors.Shuffle();

            if (playerPrefabs.Count > 0 && playerPersDefs.Count > 0)
            {
                _validAiRegions.Clear();
                GetValidAiRegions(_validAiRegions);


                if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
                {
                    _validAiRegions.RemoveAll(r => !ManagerBehaviour<TutorialManager>.instance.IsValidAiPlayerRegion(r));
                    // In a tutorial, the tutorial filters the regions and its own player count
                    // replaces the requested one, without the region cap.
                    playerCount = ManagerBehaviour<TutorialManager>.instance.tutorial.aiPlayerCount;
                }
                else
                {
                    // Example: 5 requested and 4 valid regions give 3 players.
                    playerCount = Mathf.Min(playerCount, _validAiRegions.Count - 1); //-1 because one region is for human player
                }

                for (var p = 0; p < playerCount; ++p)
                {
                    var playerPrefab = playerPrefabs.RandomItem();
                    var personality = playerPersDefs.RandomItem();
                    // Colors cycle when players outnumber them; with 4 colors, player 4 reuses
                    // color 0.
                    var color = playerColors[p % playerColors.Count];
                    CreatePlayer(playerPrefab, personality, color);
                }
            }
            else
            {
                if (playerPrefabs.Count == 0)
                {
                    Debug.LogError($"No {typeof(AiPlayer)} prefabs found in the GDB!");
                }

                if (playerPersDefs.Count == 0)
                {
                    Debug.LogError($"No {typeof(AiPlayerPersonality)} assets found in the GDB!");
                }
            }

            // Both asset lists go back to ListPool here and must not be used after this point.
            ListPool<AiPlayerPersonality>.Return(playerPersDefs);
            ListPool<AiPlayer>.Return(playerPrefabs);
        }

        private AiPlayer CreatePlayer(AiPlayer prefab, AiPlayerPersonality personality, Color color)
        {
            var playerNetId = -1;
            // The network id is -1, and the color's alpha is dropped when it is packed into the
            // vector.
            var instance = AiPlayer.Create(prefab, personality, GetRandomName(), new SerializableVector3(color.r, color.g, color.b), playerNetId);
            // The player is added before OnWorldBecameReady, so it is already tracked while that
            // runs.
            _aiPlayers.Add(instance);

            instance.OnWorldBecameReady(false);
            return instance;
        }

        private void GetValidAiRegions(List<Region> validRegions)
        {
            var humanHq = Player.humanPlayer.hq;

            foreach (var region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                // A region qualifies only if it has a settlement and an available resource, its
                // permit is not taken, and it does not hold the human HQ.
                var isValidRegion = region.settlement != null &&
                               region.IsAnyResourceAvailable() &&
                               !ManagerBehaviour<PermitManager>.instance.IsPermitTaken(region) &&
                               (humanHq== null || humanHq.region!= region);
                if (isValidRegion)
                {
                    validRegions.Add(region);
                }
            }

            // Shuffling makes the order of starting-region assignment random.
            validRegions.Shuffle();
        }



        private void OnActorDeregistered(IActor actor)
        {
            if (actor is AiPlayer aiPlayer)
            {
                RemovePlayer(aiPlayer);
            }
        }

        private void InitializePlayerNames()
        {
            var nameList = ManagerBehaviour<GameParametersManager>.instance.world.aiNames;
            if (!nameList)
            {
                // If no AI name is given, it means we are using the default list
                nameList = defaultNameList;
            }

            nameList.LoadNames(_aiPlayerNames, _aiPlayerNameSuffixes);
        }

        private string GetRandomName()
        {
            // Lazy filling covers games where the names were never loaded, such as one loaded from
            // a save.
            if (_aiPlayerNames.Count == 0)
            {
                InitializePlayerNames();
            }

            // Draws from the world's deterministic random rather than UnityEngine.Random.
            var r = ManagerBehaviour<World>.instance.deterministicRandom;
            var name = _aiPlayerNames[r.Next(_aiPlayerNames.Count)];
            // Name and suffix are drawn independently, so two AIs can get the same full name.
            var suffix = _aiPlayerNameSuffixes[r.Next(_aiPlayerNameSuffixes.Count)];
            return name + " " + suffix;
        }

        private void OnHumanPayerHqBuilt(Headquarters hq)
        {
            // Unsubscribing first means the assignment runs only once.
            Player.humanPlayer.onHqBuilt -= OnHumanPayerHqBuilt;
            SetAiPlayersStartingRegion();
        }

        private void SetAiPlayersStartingRegion()
        {
            if (!ManagerBehaviour<ScenarioManager>.instance.CanTickAi())
            {
                return;
            }

            _validAiRegions.Clear();
            GetValidAiRegions(_validAiRegions);
            var currentRegion = 0;

            // Only players without an HQ consume regions, in list order; with 3 such players and 2
            // regions, the third gets none.
            for (var i = 0; i < aiPlayers.count; ++i)
            {
                var ai = aiPlayers[i];
                if (!ai.hqBuilt)
                {
                    if (currentRegion >= _validAiRegions.Count)
                    {
                        // Running out of regions leaves the remaining players without a starting
                        // region.
                        return;
                    }

                    var region = _validAiRegions[currentRegion];
                    ai.SetStartingRegion(region);
                    currentRegion++;
                }
            }
        }

        private void OnDayStart(GameDate gameDate)
        {
            _runner.DailyTick();
        }

        #region MonoBehaviour

        private void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            if (ManagerBehaviour<ScenarioManager>.instance.CanTickAi())
            {
                _runner.Update();
            }
        }

        protected override void OnDestroy()
        {
            // Managers may already be destroyed at teardown, hence the null checks.
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
            }

            if (ManagerBehaviour<ActorManager>.instance != null)
            {
                ManagerBehaviour<ActorManager>.instance.actorDeregistered -= OnActorDeregistered;
            }

            base.OnDestroy();
        }

        #endregion

        #region ILateWorldReadyListener implementation

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            var playerHQ = Player.humanPlayer;
            // Starting regions wait for the human HQ, because candidate regions exclude the region
            // that holds it.
            if (!playerHQ.hqBuilt)
            {
                playerHQ.onHqBuilt += OnHumanPayerHqBuilt;
            }
            else
            {
                SetAiPlayersStartingRegion();
            }


            _isInitialized = true;
        }

        #endregion

        #region IWorldReadyListener implementation

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // With no saved AIs, no room or request for new ones, and a scenario that cannot
            // create any, there is nothing to run, and disabling stops Update.
            if (_aiPlayers.Count == 0 && aiPlayerCount<=0 && !ManagerBehaviour<ScenarioManager>.instance.CanCreateAiPlayers())
            {
                enabled = false;
                return;
            }

            // Loaded games take players and runner from the save; new games spawn players and
            // create a fresh runner.
            if (!isLoadedFromSavegame)
            {
                InitializePlayerNames();
                SpawnPlayers(aiPlayerCount);

                _runner = new AiPlayerRunner();
            }

            foreach (var aiPlayer in _aiPlayers)
            {
                aiPlayer.Initialize(isLoadedFromSavegame);
            }

            // A tutorial override replaces this asset's default strategy.
            if (!ManagerBehaviour<TutorialManager>.instance.TryGetAiSchedulingStrategyOverride(out var defaultStrategy))
            {
                defaultStrategy = schedulingStrategy;
            }

            // The runner must exist here: on load it comes from the save, otherwise it was just
            // created above.
            _runner.Initialize(aiPlayers, defaultStrategy, isLoadedFromSavegame);
            ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
            ManagerBehaviour<ActorManager>.instance.actorDeregistered += OnActorDeregistered;
        }

        #endregion
    }
}
