/*
 * Runs the active scenario during play. When the world becomes ready it turns the definition's
 * objectives, paired constraints and global constraints into live instances. These are backed by a
 * cloned ScenarioData that is saved with the game, so progress survives a reload. Game actions and
 * day ends drive completion and failure checks, and completed objectives keep their score and date
 * for the final score. Between world ready and completion or failure, isScenarioActive gates the
 * tracking. The same class acts as a validator and speed override: editing mode loosens build,
 * demolish and permit rules, and playing mode enforces the scenario's building restrictions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class ScenarioManager : ManagerBehaviour<ScenarioManager>, IWorldReadyListener, IBuildingValidator, IDemolishValidator, IGameSpeedOverride, ILateWorldReadyListener
    {
        [SavegameSerialized]
        public ScenarioDefinition scenario;
        public bool isEditing { get; set; }
        public bool hasScenario { get; private set; }
        /// <summary>
        /// Becomes false once the scenario completes or fails, which stops all further objective
        /// and constraint checks.
        /// </summary>
        public bool isScenarioActive => hasScenario && !hasScenarioCompleted && !hasScenarioFailed;
        /// <summary>
        /// Index i of the objectives pairs objective i with constraint i, so this count also sizes
        /// completedObjectives and constraintInstances.
        /// </summary>
        public int ObjectivesCount => scenarioParameters?.objectives.Length ?? 0;
        public int PermanentEventCount => scenarioParameters?.permanentEvents.Length ?? 0;
        public ScenarioParameters scenarioParameters => scenario?.scenarioParameters;
        public string scenarioSaveFilePath => scenario?.saveFilePath;
        public Texture2D scenarioHeightmap
        {
            get
            {
                // Uses Unity object truthiness, so an unassigned or destroyed asset heightmap
                // falls back to the imported one.
                if (!assetHeightmap)
                {
                    return importedHeightmap;
                }
                return assetHeightmap;
            }
        }

        [UnityEngine.SerializeField]
        public bool hasScenarioCompleted;
        [UnityEngine.SerializeField]
        public bool hasScenarioFailed;
        [UnityEngine.SerializeField]
        ScenarioEndPanel.ScenarioEndUIViewModel endUi;
        [SavegameSerialized]
        public bool usedCheats;

        public WorldStartupParameters worldStartupParameters;

        private Texture2D assetHeightmap;

        public readonly ScenarioTrackerRecipeUsers recipeUserTracker = new ScenarioTrackerRecipeUsers();
        private readonly HashSet<Building> restrictedBuildings = new HashSet<Building>();

        private TextureMapImporter _textureMapImporter = new TextureMapImporter();

        private ScenarioConstraint[] constraintInstances;
        private ScenarioConstraint[] globalConstraintInstances;

        private Texture2D importedHeightmap;

        private ScenarioObjective[] objectiveInstances;

        [Serializable]
        [SavegameSpecialSerialized]
        struct CompletedObjective
        {
            [SavegameSerialized]
            public ScenarioObjective objective;
            [SavegameSerialized]
            public ScenarioConstraint constraint;
            [SavegameSerialized]
            public int score;
            [SavegameSerialized]
            public GameDate completedOn;
        }

        [SavegameSerialized]
        private CompletedObjective[] completedObjectives;

        /// <summary>
        /// Runtime copy of the definition's data. It is saved with the game. Being non-null at
        /// world ready means a save was loaded, and its progress is reused.
        /// </summary>
        [SavegameSerialized]
        private ScenarioData scenarioData;

        public event Action OnScenarioFailEvent;
        public event Action OnScenarioCompleteEvent;
        public void SetScenario(ScenarioDefinition scenario) => this.scenario = scenario;

        /// <summary>
        /// Records objective index as completed and freezes its score as the objective's score plus
        /// its paired constraint's score at this moment. The array is first resized to the current
        /// objective count, so entries keep their positions. Nothing happens once the scenario has
        /// completed or failed.
        /// </summary>
        public void CompleteObjective(int index)
        {
            if (!isScenarioActive)
            {
                // The new scenario end flow has been finished - don't do anything
                return;
            }
            if (completedObjectives.Length != scenarioParameters.objectives.Length)
            {
                Array.Resize(ref completedObjectives, scenarioParameters.objectives.Length);
            }
            var objectiveConstraintPair = scenarioParameters.objectives[index];
            completedObjectives[index] = new CompletedObjective
            {
                objective = objectiveConstraintPair.objective,
                constraint = objectiveConstraintPair.constraint,
                score = objectiveInstances[index].CalculateScore() + constraintInstances[index].CalculateScore(),
                completedOn = ManagerBehaviour<TimeManager>.instance.today,
            };
        }

        public void ClearScenario()
        {
            hasScenario = false;
            scenarioData = null;
            scenario = null;
            completedObjectives = null;
            ClearScenarioData();
        }

        public void RegenerateScenarioMap()
        {
            if (worldStartupParameters == null)
            {
                return;
            }
            // Returns to the main menu first and starts the generation coroutine on the menu
            // object, since this manager's world is being torn down.
            CachedManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(mainMenu => mainMenu.StartCoroutine(StartScenarioGeneration(mainMenu, worldStartupParameters)));
        }

        /// <summary>
        /// Adds the frozen scores of completed objectives, where uncompleted entries add 0, to the
        /// current scores of the global constraints. For example, completed entries of 30 and 20
        /// plus one global constraint scoring 5 give 55. Once OnScenarioComplete has cleared the
        /// instances, the global array is empty and only stored scores count.
        /// </summary>
        public int GetFinalScore()
        {
            int score = 0;
            foreach (var objective in completedObjectives)
            {
                score += objective.score;
            }
            foreach (var constraint in globalConstraintInstances)
            {
                score += constraint.CalculateScore();
            }
            return score;
        }
        
        public bool IsCompleted(int index)
        {
            if (index < 0 || index >= completedObjectives.Length)
            {
                return false;
            }
            // Unity converts the stored objective reference to a bool, so a default entry yields
            // false.
            return completedObjectives[index].objective;
        }

        public GameDate GetCompletionTime(int index)
        {
            if (index < 0 || index >= completedObjectives.Length)
            {
                return GameDate.MIN_DATE;
            }
            // An entry that is in range but was never completed holds the default GameDate.
            return completedObjectives[index].completedOn;
        }

        public float GetProgress(int index) => objectiveInstances[index].GetProgress();

        public float GetConstraintProgress(int index) => constraintInstances[index].GetProgress();

        public string GetObjectiveDescription(int index) => objectiveInstances[index].GetDescription();

        public ScenarioWorldEvent GetPermanentEvent(int index) => scenarioParameters.permanentEvents[index];

        public string GetObjectiveStatus(int index) => objectiveInstances[index].GetStatus();

        public string GetConstraintStatus(int index) => constraintInstances[index].GetStatus();

        public SVGAsset GetIcon(int index) => objectiveInstances[index].GetIcon();

        public ScenarioCategory GetObjectiveCategory(int index) => objectiveInstances[index].category;

        public bool IsObjectiveOptional(int index) => objectiveInstances[index].IsOptional;

        /// <summary>
        /// The listed menu and demolish commands are forced on only while editing. Every other
        /// command is never forced on.
        /// </summary>
        public bool ConstructionBarCommandIsAlwaysEnabled(ConstructionBarCommand command)
        {
            switch (command.behaviour)
            {
                case ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU:
                case ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU:
                case ConstructionBarCommandBehaviour.START_DEMOLISH_MODE:
                case ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU:
                case ConstructionBarCommandBehaviour.OPEN_NETWORK_LIMITS_MENU:
                case ConstructionBarCommandBehaviour.OPEN_CUSTOM_BUILDINGS_MENU:
                    return isEditing;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The checks below are the hooks the game queries. Editing lifts limits such as money,
        /// permits and tech, and keeps the AI and state pathfinding idle while the map is being
        /// changed.
        /// </summary>
        public bool CanTickAi() => !isEditing;

        public bool CanAiRepurposeBuildings() => !isEditing;

        public bool CanBuildShops() => isEditing;

        public bool CanBuildAnythingRegardlessOfTechTree() => false;

        public bool CanUnlockForFree() => isEditing;

        public bool PermitsAreAcquiredForFree() => isEditing;

        public bool PermitsCanBeAuctionedOrPurchasedFromOtherPlayers() => !PermitsAreAcquiredForFree();

        public bool CanTerraformWithoutPermit() => isEditing;

        public bool CanCreateAiPlayers() => isEditing;

        public bool CanAlwaysDemolishResources() => isEditing;

        public bool CanAlwaysDemolishPlayerOrStateNetworks() => isEditing;

        public bool CanBuildAsState() => isEditing;

        public bool StatePathfinderCanRebuildPaths() => !isEditing;
        
        public bool CanPlaceStateConnections() => isEditing;

        public bool CanEditSettlements() => isEditing;

        public bool HasInfiniteMoney(MoneyAgent moneyAgent) => isEditing;

        /// <summary>
        /// Reacts only to actions of the active player during play. Objectives are checked first,
        /// so an action that completes objective i also stops constraint i from failing the
        /// scenario on that same action. A paired or global constraint failure returns before the
        /// completion check, so a failing action never also completes the scenario.
        /// </summary>
        private void OnGameActionPerformed(GameActionPerformedEvent e)
        {
            if (isEditing || !isScenarioActive || e.performer != Player.activeActor)
            {
                return;
            }
            for (int i = 0; i < objectiveInstances.Length; i++)
            {
                if (!IsCompleted(i) && objectiveInstances[i].CheckCompleted(e.action))
                {
                    CompleteObjective(i);
                }
            }
            for (int i = 0; i < constraintInstances.Length; i++)
            {
                if (!IsCompleted(i) && constraintInstances[i].CheckFailed(e.action))
                {
                    OnScenarioFail();
                    return;
                }
            }
            for (int i = 0; i < globalConstraintInstances.Length; i++)
            {
                if (globalConstraintInstances[i].CheckFailed(e.action))
                {
                    OnScenarioFail();
                    return;
                }
            }
            CheckHasScenarioCompleted();
        }

        /// <summary>
        /// Completes objectives that poll at day end, then checks overall completion. An exception
        /// is logged and swallowed so day end processing keeps going, but any objectives after the
        /// throwing one are skipped for that day.
        /// </summary>
        private void PollActiveObjectives(GameDate date)
        {
            try
            {
                for (int i = 0; i < objectiveInstances.Length; i++)
                {
                    if (!IsCompleted(i) && objectiveInstances[i].pollingEnabled && objectiveInstances[i].PollCompletedOnDayEnd(date))
                    {
                        CompleteObjective(i);
                    }
                }
                CheckHasScenarioCompleted();
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Exception in {0}", nameof(PollActiveObjectives));
                Debug.LogException(exception);
            }
        }

        private void PollActiveConstraints()
        {
            try
            {
                for (int i = 0; i < constraintInstances.Length; i++)
                {
                    // A constraint stops being able to fail once its paired objective is
                    // completed.
                    if (!IsCompleted(i) && constraintInstances[i].pollingEnabled && constraintInstances[i].PollFailed())
                    {
                        OnScenarioFail();
                        return;
                    }
                }
                foreach (var constraint in globalConstraintInstances)
                {
                    if (constraint.pollingEnabled && constraint.PollFailed())
                    {
                        OnScenarioFail();
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Exception in {0}", nameof(PollActiveConstraints));
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Objectives are polled before constraints. If that completes the scenario,
        /// OnScenarioComplete has already emptied the instance arrays, so the constraint polling
        /// finds nothing to fail.
        /// </summary>
        private void OnDayEnd(GameDate today)
        {
            if (!isScenarioActive)
            {
                return;
            }
            PollActiveObjectives(today);
            PollActiveConstraints();
        }

        /// <summary>
        /// Unlike completion, failure leaves the instances and tracker in place. They are released
        /// on ClearScenario or destroy.
        /// </summary>
        private void OnScenarioFail()
        {
            hasScenarioFailed = true;
            OnScenarioFailEvent?.Invoke();
        }
        
        private void OnScenarioComplete()
        {
            hasScenarioCompleted = true; 
            OnScenarioCompleteEvent?.Invoke();
            // Releases the live instances after listeners have run, while completedObjectives is
            // kept for scoring.
            ClearScenarioData();
        }

        /// <summary>
        /// Copies the restricted building list into a set, so CanBuild can check membership
        /// quickly.
        /// </summary>
        private void CacheScenarioProperties()
        {
            restrictedBuildings.Clear();
            foreach (var restrictedBuilding in scenarioParameters.restrictedBuildings)
            {
                restrictedBuildings.Add(restrictedBuilding);
            }
        }

        private void InitializeScenario()
        {
            int objectivesLength = scenarioParameters.objectives.Length;
            int constraintsLength = scenarioParameters.constraints.Length;

            // A null scenarioData means no save supplied progress, so the template is cloned
            // rather than used directly, which keeps the asset unchanged.
            bool isNewData = scenarioData == null;
            if (isNewData)
            {
                scenarioData = scenario.scenarioData.Clone();
            }

            CacheScenarioProperties();
            // Registers the buildings already present, because the add and remove callbacks only
            // report later changes.
            recipeUserTracker.RegisterAllBuildings();
            if (objectiveInstances != null)
            {
                Utils.DestroyAll(objectiveInstances);
            }
            if (constraintInstances != null)
            {
                Utils.DestroyAll(constraintInstances);
            }
            if (globalConstraintInstances != null)
            {
                Utils.DestroyAll(globalConstraintInstances);
            }
            // Saved completion is kept and only resized to the current objective count; it is
            // reset only when the scenario data is fresh.
            Array.Resize(ref completedObjectives, objectivesLength);
            objectiveInstances = new ScenarioObjective[objectivesLength];
            // Sized by the objective count, not the constraint count, because each objective has
            // its own paired constraint at the same index.
            constraintInstances = new ScenarioConstraint[objectivesLength];
            globalConstraintInstances = new ScenarioConstraint[constraintsLength];

            // Must run before InstantiateElements, which hands each instance its entry from
            // scenarioData.
            ValidateScenarioData();
            InstantiateElements();

            if (isNewData)
            {
                // Done after instantiation so a fresh scenario starts with no completed
                // objectives, even if the array held earlier values.
                Array.Clear(completedObjectives, 0, completedObjectives.Length);
            }
        }

        /// <summary>
        /// Grows or shrinks the data arrays to match the definition and creates default data for
        /// any null entry. Saved entries are kept. An objective pair missing either element gets no
        /// data, matching InstantiateElements, which then leaves that slot empty.
        /// </summary>
        private void ValidateScenarioData()
        {
            int objectivesLength = scenarioParameters.objectives.Length;
            int constraintsLength = scenarioParameters.constraints.Length;
            Utils.InitializeOrResize(ref scenarioData.objectivesData, objectivesLength);
            Utils.InitializeOrResize(ref scenarioData.constraintsData, objectivesLength);
            Utils.InitializeOrResize(ref scenarioData.globalConstraintsData, constraintsLength);

            for (int i = 0; i < objectivesLength; i++)
            {
                var pair = scenarioParameters.objectives[i];
                if (pair.objective && pair.constraint)
                {
                    if (scenarioData.objectivesData[i] == null)
                    {
                        scenarioData.objectivesData[i] = pair.objective.CreateData();
                    }
                    if (scenarioData.constraintsData[i] == null)
                    {
                        scenarioData.constraintsData[i] = pair.constraint.CreateData();
                    }
                }
            }

            for (int i = 0; i < constraintsLength; i++)
            {
                if (scenarioData.globalConstraintsData[i] == null)
                {
                    scenarioData.globalConstraintsData[i] = scenarioParameters.constraints[i].CreateData();
                }
            }
        }

        private void InstantiateElements()
        {
            int objectivesLength = scenarioParameters.objectives.Length;
            int constraintsLength = scenarioParameters.constraints.Length;

            for (int i = 0; i < objectivesLength; i++)
            {
                var pair = scenarioParameters.objectives[i];
                if (pair.objective && pair.constraint)
                {
                    // Instantiate copies the asset, so instance state never changes the
                    // definition's objective or constraint.
                    objectiveInstances[i] = Instantiate(pair.objective);
                    constraintInstances[i] = Instantiate(pair.constraint);
                    // The instance receives the data object held in scenarioData, so its progress
                    // is what gets saved.
                    objectiveInstances[i].SetData(scenarioData.objectivesData[i]);
                    constraintInstances[i].SetData(scenarioData.constraintsData[i]);
                }
            }

            for (int i = 0; i < constraintsLength; i++)
            {
                globalConstraintInstances[i] = Instantiate(scenarioParameters.constraints[i]);
                globalConstraintInstances[i].SetData(scenarioData.globalConstraintsData[i]);
            }
        }

        /// <summary>
        /// Only objectives whose logic is Normal decide completion, so optional ones are ignored.
        /// In winOneMode one completed Normal objective is enough. Otherwise all of them are
        /// needed: with three objectives, one optional, the two Normal ones must be complete. With
        /// no Normal objectives, the all mode completes at once and winOneMode never completes.
        /// </summary>
        private void CheckHasScenarioCompleted()
        {
            bool scenarioCompleted = false;
            if (scenarioParameters.winOneMode)
            {
                for (int i = 0; i < objectiveInstances.Length; i++)
                {
                    if (objectiveInstances[i].IsNormal && completedObjectives[i].objective)
                    {
                        scenarioCompleted = true;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < objectiveInstances.Length; i++)
                {
                    if (objectiveInstances[i].IsNormal && !completedObjectives[i].objective)
                    {
                        return;
                    }
                }
                scenarioCompleted = true;
            }

            if (scenarioCompleted)
            {
                OnScenarioComplete();
            }
        }

        /// <summary>
        /// Each permanent event is forced and marked permanent on the active player's world events.
        /// Creation parameters come from a pool and are filled again for every event.
        /// </summary>
        private void ApplyPermanentEvents()
        {
            foreach (var workEvent in scenario.scenarioParameters.permanentEvents)
            {
                var creationParams = WorldEventCreationParams.GetFromPool();
                creationParams.settings = workEvent.settings;
                creationParams.permanent = true;
                creationParams.forceEvent = true;
                ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(workEvent.data, Player.activeActor.worldEvents, creationParams);
            }
        }

        private void ClearScenarioData()
        {
            if (objectiveInstances != null)
            {
                Utils.DestroyAll(objectiveInstances);
            }
            if (constraintInstances != null)
            {
                Utils.DestroyAll(constraintInstances);
            }
            if (globalConstraintInstances != null)
            {
                Utils.DestroyAll(globalConstraintInstances);
            }
            // Empty arrays rather than null, so the loops in the check and poll methods run zero
            // times.
            objectiveInstances = new ScenarioObjective[0];
            constraintInstances = new ScenarioConstraint[0];
            globalConstraintInstances = new ScenarioConstraint[0];
            recipeUserTracker.Clear();
        }

        private IEnumerator StartScenarioGeneration(MainMenu mainMenu, WorldStartupParameters startupParameters)
        {
            // Waits one frame after the return to the main menu before staging the world and
            // starting the game.
            yield return null;
            WorldStartupParameters.Stage(startupParameters.worldSource);
            mainMenu.StartGame();
        }

        /// <summary>
        /// The tracker follows building changes only during play. Buildings present at start are
        /// added by RegisterAllBuildings in InitializeScenario.
        /// </summary>
        private void OnBuildingDestroyed(Building building)
        {
            if (isScenarioActive)
            {
                recipeUserTracker.RemoveBuilding(building);
            }
        }

        private void OnBuildingRegistered(Building building)
        {
            if (isScenarioActive)
            {
                recipeUserTracker.AddBuilding(building);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            ManagerBehaviour<DemolishManager>.instance.RegisterValidator(this);
            ManagerBehaviour<BuildingManager>.instance.RegisterValidator(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearScenarioData();
            // Only the imported heightmap is destroyed here. The asset heightmap is not owned by
            // this manager.
            if (importedHeightmap)
            {
                Destroy(importedHeightmap);
            }
        }

        /// <summary>
        /// Allows everything when no scenario is loaded. Otherwise a building is refused if it is
        /// listed, carries a restricted tag, or belongs to any restricted category. A null category
        /// list restricts nothing.
        /// </summary>
        public bool CanBuild(Building building)
        {
            if (!hasScenario)
            {
                return true;
            }
            if (restrictedBuildings.Contains(building) || building.HasAnyTag(scenarioParameters.restrictedTags))
            {
                return false;
            }
            return scenarioParameters.restrictedBuildingCategories?.All((DataCategory c) => !building.category.IsInCategory(c)) ?? true;
        }

        /// <summary>
        /// Demolishing is allowed without a scenario, when the scenario permits it, or while
        /// editing.
        /// </summary>
        public bool Validate()
        {
            return !hasScenario || scenarioParameters.demolishing || isEditing;
        }

        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            // Reports an override only while editing, and then the speed level given is -1.
            speedLevel = -1;
            return isEditing;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Permanent events are applied only to a world that was not loaded from a savegame.
            if (!isLoadedFromSavegame && hasScenario)
            {
                ApplyPermanentEvents();
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // scenario is saved with the game, so after a load it comes from the savegame rather
            // than from SetScenario.
            hasScenario = scenario != null;
            if (hasScenario)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
                ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;
                ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered += OnBuildingRegistered;
                ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameActionPerformedEvent>(this, OnGameActionPerformed);
                // Callbacks are hooked before initialization, and elements that listen for world
                // ready are notified only after their instances and data exist.
                InitializeScenario();
                Utils.ForEach(objectiveInstances.OfType<IWorldReadyListener>(), o => o.OnWorldBecameReady(isLoadedFromSavegame));
                Utils.ForEach(constraintInstances.OfType<IWorldReadyListener>(), o => o.OnWorldBecameReady(isLoadedFromSavegame));
                Utils.ForEach(globalConstraintInstances.OfType<IWorldReadyListener>(), o => o.OnWorldBecameReady(isLoadedFromSavegame));
            }
        }
    }
}
