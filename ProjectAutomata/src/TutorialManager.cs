/*
 * Drives a tutorial as a sequence of steps, each holding objectives that are completed in order.
 * An objective finishes when a game action by the active actor satisfies it or when polling
 * reports it done; finishing the last one advances to the next visible step after a short realtime
 * delay. While a tutorial is active, the manager also gates player input, building, path
 * placement, camera use, game speed and AI region choice through the current objective. The player
 * may step back a limited number of steps and sees those steps as already completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class TutorialManager : ManagerBehaviour<TutorialManager>, IWorldReadyListener, IGameSpeedOverride
    {
        [GameDataObjectProperty(typeof(Theme))]
        public Theme forceTheme;

        // Used for when tutorial needs to control ai player's behaviour
        public AiSchedulingStrategy aiSchedulingStrategyOverride;

        [SerializeField]
        private float _inputFilteringUpdateInterval = 1f;
        [SerializeField]
        private float _pollingInterval = 1f;
        [SerializeField]
        private float _delayBetweenSteps = 0.5f;
        [SerializeField]
        private float _indicatorsDelay = 1f;
        [SerializeField]
        private int _maxStepsUserCanGoBack = 1;
        [SerializeField]
        private Material _previewMaterial;
        [SerializeField]
        private TargetIndicatorManager _targetIndicatorManager;

        [SerializeField]
        private UnityEvent _onActivated;

        /// <summary>
        /// Saved with the game; when false, the gating checks permit everything and Start sets
        /// nothing up.
        /// </summary>
        [SavegameSerialized]
        public bool _isTutorialActive;

        /// <summary>
        /// _stepIndex is the step shown, _latestStepIndex the furthest step reached,
        /// _objectiveIndex the current objective in the shown step (equal to the objective count
        /// when all are done), and _objectIndexInLatestStep the progress restored on returning to
        /// the furthest step.
        /// </summary>
        private int _stepIndex;
        private int _latestStepIndex;
        private int _objectiveIndex;
        private int _objectIndexInLatestStep;
        /// <summary>
        /// Objects exempt from input filtering, rebuilt on each pass of UpdateInputFilteringAsync.
        /// </summary>
        private readonly ICollection<GameObject> _ignoreInputFiltering = new HashSet<GameObject>();
        private TutorialIgnoreInputFiltering[] _ignoreInputFilters;
        private double _nextPollingTime;

        public bool isTutorialActive { get => _isTutorialActive; set => _isTutorialActive = value; }

        public Tutorial tutorial { get; set; }

        public Material previewMaterial => _previewMaterial;

        public TutorialStep step
        {
            get {
                if (!tutorial)
                    return null;
                return tutorial.steps[_stepIndex];
            }
        }

        public int stepNumber
        {
            get
            {
                // Counts the current step plus every visible step before it; with steps [shown,
                // hidden, shown] and _stepIndex 2, the result is 2.
                int result = 1;
                for(int i = 0; i < _stepIndex; i++)
                {
                    if (tutorial.steps[i].hide)
                        continue;
                    ++result;
                }
                return result;
            }
        }

        public int stepCount
        {
            get { return tutorial.steps.Length; }
        }

        public int visibleStepCount
        {
            get
            {
                int result = 0;
                foreach (TutorialStep step in tutorial.steps)
                    if (!step.hide)
                        ++result;
                return result;
            }
        }

        public TutorialObjective objective
        {
            get
            {
                if (!step || _objectiveIndex >= step.objectives.Length)
                    return null;
                return step.objectives[_objectiveIndex];
            }
        }

        public bool tutorialCompleted
        {
            get
            {
                if (!tutorial)
                    return false;
                // Reaching the last step counts as completion; with 5 steps this is true from
                // index 4.
                return _stepIndex >= tutorial.steps.Length - 1;
            }
        }

        public bool waitingToAdvance { get; private set; }
        /// <summary>
        /// With _maxStepsUserCanGoBack set to 1, going back is allowed only from the furthest step:
        /// at latest 3 and index 3 the gap of 0 is below 1, but after one step back the gap of 1 is
        /// not.
        /// </summary>
        public bool canGoBack { get => _stepIndex > 0 && (_latestStepIndex - _stepIndex) < _maxStepsUserCanGoBack; }
        public bool canObjectiveBeInterrupted { get => objective == null || objective.canBeInterrupted; }
        public bool isOldStep { get => _stepIndex < _latestStepIndex; }

        protected TutorialIgnoreInputFiltering[] ignoreInputFilters
        {
            get
            {
                // Found on first use and cached for the rest of this manager's life.
                if (_ignoreInputFilters == null)
                    _ignoreInputFilters = Resources.FindObjectsOfTypeAll<TutorialIgnoreInputFiltering>();
                return _ignoreInputFilters;
            }
        }

        public bool CanInteractWith(GameObject target)
        {
            if (!isTutorialActive)
                return true;
            // Exempt objects pass even when the current objective would reject them; with no
            // objective, every other object is blocked.
            if (_ignoreInputFiltering.Contains(target))
                return true;
            return objective != null && objective.CanInteractWith(target);
        }

        public bool CanBuildAt(int tile, Direction direction)
        {
            if (!isTutorialActive)
                return true;
            var buildingObjective = objective as BuildBuildingTutorialObjective;
            // During a tutorial, building is allowed only while the current objective is a
            // building objective that accepts the tile and direction.
            return buildingObjective != null && buildingObjective.CanBuildAt(tile, direction);
        }

        public bool CanPlacePath(List<int> path)
        {
            if (!isTutorialActive)
                return true;
            var pathObjective = objective as PlacePathTutorialObjective;
            return pathObjective != null && pathObjective.CanPlacePath(path);
        }

        public void RemoveInvalidPathTiles(IList<int> path)
        {
            if (!isTutorialActive || !objective)
                return;
            objective.RemoveInvalidPathTiles(path);
        }

        public bool CanToggleCameraMode()
        {
            if (!isTutorialActive)
                return true;
            var cameraObjective = objective as CameraManipulationTutorialObjective;
            return cameraObjective && cameraObjective.manipulation == CameraManipulationType.ModeToggle;
        }

        public bool IsCameraLocked(CameraLockOptions lockOptions)
        {
            // Locked only when the objective's lock options contain every requested flag; asking
            // for two flags when the objective sets only one returns false. Nothing is locked once
            // the tutorial is completed.
            return !tutorialCompleted && objective != null && (objective.camera.lockOptions & lockOptions) == lockOptions;
        }

        [ContextMenu("Next Tutorial")]
        public void NextTutorial()
        {
            // The next tutorial is started from the main menu's coroutine, one frame after
            // returning to the menu.
            if (GetNextTuorialIndex(out var nextTutorialIndex))
            {
                MainMenu.instance.ReturnToMainMenuImmediately((mainMenu) =>
                {
                    mainMenu.StartCoroutine(StartNextTutorialAsync(mainMenu, nextTutorialIndex));
                });
            }
        }

        public int GetTutorialIndex()
        {
            if (!MainMenu.instance)
                return -1;
            // Returns -1 when there is no main menu or when the tutorial is not in the menu's
            // list.
            return MainMenu.instance.tutorials.IndexOf(instance.tutorial);
        }

        public bool GetNextTuorialIndex(out int nextTutorialIndex)
        {
            nextTutorialIndex = -1;
            int tutorialIndex = GetTutorialIndex();
            if (tutorialIndex >= 0)
                nextTutorialIndex = tutorialIndex + 1;
            return tutorialIndex >= 0;
        }

        public bool CanAdvanceTutorial()
        {
            if (waitingToAdvance)
                return false;
            if (tutorialCompleted)
                return false;
            // A step with objectives can be advanced only once all of them are done.
            if (step.hasObjectives)
            {
                if (_objectiveIndex < step.objectives.Length)
                    return false;
            }
            return true;
        }

        public void GoBack()
        {
            if (!canGoBack)
                return;
            _stepIndex--;
            // The earlier step is shown with all its objectives marked done.
            _objectiveIndex = step.objectives.Length;
        }

        public void AdvanceTutorial(bool forced = false)
        {
            if (!forced && !CanAdvanceTutorial())
                return;

            float delay = 0f;
            // The delay applies only when a step with objectives is finished for the first time;
            // revisited steps and steps without objectives advance at once.
            if (step.hasObjectives && !isOldStep)
                delay = _delayBetweenSteps;
            StartCoroutine(AdvanceTutorialDelayed(delay));
        }

        public bool IsObjectiveCompleted(TutorialObjective objective)
        {
            int objectiveIndex = Array.IndexOf(step.objectives, objective);
            if (objectiveIndex < 0)
                return false;
            return _objectiveIndex > objectiveIndex;
        }

        public void RegisterTarget(TutorialObjectiveTarget target)
        {
            _targetIndicatorManager.RegisterTarget(target);
        }

        public void UnregisterTarget(TutorialObjectiveTarget target)
        {
            _targetIndicatorManager.UnregisterTarget(target);
        }

        private IEnumerator StartNextTutorialAsync(MainMenu mainMenu, int nextTutorialIndex)
        {
            yield return null;
            mainMenu.StartTutorial(nextTutorialIndex);
        }

        private IEnumerator AdvanceTutorialDelayed(float delay)
        {
            // Stays set for the whole delay, so repeated advance requests and objective polling
            // are ignored until the step changes.
            waitingToAdvance = true;
            if(delay > 0f)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            do
            {
                // Hidden steps are skipped, but the loop stops at the last step even if that step
                // is hidden.
                _stepIndex++;
            }
            while (!tutorialCompleted && step.hide);
            _latestStepIndex = Mathf.Max(_latestStepIndex, _stepIndex);
            if (AnalyticsManager.instance)
                AnalyticsManager.instance.TutorialStep(GetTutorialIndex(), _latestStepIndex);
            if (tutorialCompleted)
                tutorial.Complete();
            // A revisited step shows all its objectives done; returning to the furthest step
            // resumes the objective that was current there.
            if (isOldStep)
                _objectiveIndex = step.objectives.Length;
            else
                _objectiveIndex = _objectIndexInLatestStep;
            OnObjectiveChanged();
            waitingToAdvance = false;
        }

        private void OnObjectiveCompleted()
        {
            if (objective != null)
                objective.OnCompleted();
            if (++_objectiveIndex >= step.objectives.Length)
            {
                // Resetting here means the next new step starts from its first objective.
                _objectIndexInLatestStep = 0;
                AdvanceTutorial();
            }
            else
            {
                _objectIndexInLatestStep = _objectiveIndex;
                OnObjectiveChanged();
            }
        }

        private void OnObjectiveChanged()
        {
            if (!objective)
                return;
            objective.OnActivated();
            // The indicator delay is the manager setting scaled per objective: 1 second times an
            // objective factor of 2 hides the indicators for 2 seconds.
            _targetIndicatorManager.delay = _indicatorsDelay * objective.indicatorDelay;
        }

        private void OnGameActionPerformed(GameActionPerformedEvent e)
        {
            // Only actions by the active actor can complete objectives.
            if (e.performer != Player.activeActor)
                return;
            if (objective != null && objective.CheckCompleted(e.action))
                OnObjectiveCompleted();
        }

        private IEnumerator UpdateInputFilteringAsync()
        {
            var waitUpdateInterval = new WaitForSecondsRealtime(_inputFilteringUpdateInterval);
            while (true)
            {
                _ignoreInputFiltering.Clear();
                foreach (var ignoreInput in ignoreInputFilters)
                    if (ignoreInput)
                        UpdateInputFiltering(ignoreInput.gameObject, ignoreInput.applyToChildren);
                yield return waitUpdateInterval;
            }
        }

        /// <summary>
        /// Adds the object and, when requested, every descendant, depth first.
        /// </summary>
        private void UpdateInputFiltering(GameObject root, bool applyToChildren)
        {
            _ignoreInputFiltering.Add(root);
            if (!applyToChildren)
                return;
            for (int i = 0; i < root.transform.childCount; i++)
            {
                var child = root.transform.GetChild(i);
                UpdateInputFiltering(child.gameObject, true);
            }
        }

        private void PollCurrentObjective()
        {
            try
            {
                if (!CanPollCurrentObjective())
                    return;
                if (objective.PollObjectiveCompleted())
                    OnObjectiveCompleted();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Exception in {0}", nameof(PollCurrentObjective));
                Debug.LogException(e);
            }
        }

        private bool CanPollCurrentObjective()
        {
            if (waitingToAdvance)
                return false;
            if (!objective || !objective.pollingEnabled)
                return false;
            // Objectives marked pollEveryFrame bypass the interval; the others are polled at most
            // once per _pollingInterval of unscaled time.
            if (objective.pollEveryFrame)
                return true;
            float time = Time.unscaledTime;
            if (time > _nextPollingTime)
            {
                _nextPollingTime = time + _pollingInterval;
                return true;
            }
            return false;
        }

        public bool IsValidAiPlayerRegion(Region region)
        {
            // If we are running a tutorial, ensure only regions we want can be assigned to AI players
            return !isTutorialActive || tutorial.worldData.IsValidAiPlayerRegion(region);
        }

        public bool TryGetAiSchedulingStrategyOverride(out AiSchedulingStrategy schedulingStrategyOverride)
        {
            // The out value is always set, but it applies only when the method returns true, which
            // needs an active tutorial.
            schedulingStrategyOverride = aiSchedulingStrategyOverride;
            return isTutorialActive && schedulingStrategyOverride != null;
        }

        private void Start()
        {
            if (isTutorialActive && AnalyticsManager.instance)
                AnalyticsManager.instance.TutorialStart(GetTutorialIndex());

            if (!isTutorialActive)
                return;

            StartCoroutine(UpdateInputFilteringAsync());
            // While the tutorial is active, this handler toggles the main menu and reports the key
            // as handled; it is registered with priority int.MaxValue.
            EscapeControl.instance.RegisterHandler(() =>
            {
                if (!isTutorialActive)
                    return false;
                MainMenu.instance.Toggle();
                return true;
            }, int.MaxValue);

            EventDispatcher.instance.AddReceiver<GameActionPerformedEvent>(this, OnGameActionPerformed);

            _onActivated.Invoke();
        }

        private void Update()
        {
            PollCurrentObjective();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (!isTutorialActive)
                return;
            // Each free unlock of the tutorial is unlocked in the active actor's tech tree,
            // whether the world is new or loaded from a savegame.
            foreach (var techUnlock in tutorial.freeUnlocks)
                Player.activeActor.techTree.Unlock(techUnlock);
        }

        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            // The speed level is -1 when the current objective pauses and 0 otherwise; the
            // override applies only during an active tutorial.
            bool pause = objective?.pause ?? false;
            speedLevel = pause ? -1 : 0;
            return isTutorialActive;
        }
    }
}
