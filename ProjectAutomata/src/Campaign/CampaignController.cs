/*
 * Runs a game's guided campaign: it walks a CampaignConfig's steps in order, rechecks the current
 * step's objectives against shared CampaignStatistics, and moves to the next step a short time
 * after all of them are complete. When the world is ready it either takes the campaign from the
 * world parameters for a new game or looks the config up again by its saved name, then calls
 * Initialize. GoToStep is the single path for advancing; it unlocks help entries, runs the step's
 * custom behaviour, resets objectives and refreshes the panel, and it ends the campaign once the
 * index passes the last step. Placement and event restriction flags, the step index and the
 * completion flag are saved with the game.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ProjectAutomata;

namespace Campaign
{
    [SavegameManagerObject]
    public class CampaignController : ManagerBehaviour<CampaignController>, ILateWorldReadyListener
    {
        public GameObject campaignCanvas;
        public CampaignPanel campaignPanel;
        public CampaignHelpEntriesPanel helpEntriesPanel;

        /// <summary>
        /// Will be played each time game complete all objectives of step
        /// </summary>
        public ThemedAudioEvent stepCompletedAudioEvent;
        /// <summary>
        /// Will be played each time game complete individual objective
        /// </summary>
        public ThemedAudioEvent objectiveCompletedAudioEvent;
        
        /// <summary>
        /// Receives the help entries unlocked so far on each step change, and every entry once the
        /// campaign completes.
        /// </summary>
        public HelpPanelViewModel helpPanelViewModel;

        /// <summary>
        /// The restriction flags are saved with the game and all cleared by DisableRestrictions on
        /// a new game and on completion; of them, this class reads only the two headquarters flags.
        /// </summary>
        [SavegameSerialized, HideInInspector]
        public bool dynamicEventsRestricted;

        [SavegameSerialized, HideInInspector]
        public bool staticEventsRestricted;

        [SavegameSerialized, HideInInspector]
        public bool auctionsRestricted;

        [SavegameSerialized, HideInInspector]
        public bool contractsRestricted;

        [SavegameSerialized, HideInInspector]
        public bool headquartersMustBePlacedInRegionWithResource;

        [SavegameSerialized, HideInInspector]
        public bool headquartersMustBePlacedInRegionWithThreeShops;

        [Tooltip("This categories will be enabled for contracts while campaign is active. They will be used" +
                 "only when there is no products available from the regular categories")]
        public List<ProductCategory> contractEnabledCategories;

        /// <summary>
        /// Both delays are seconds of unscaled time, so game speed and pause do not stretch them.
        /// </summary>
        private readonly float _completedRecheckDelay = 0.5f;
        private readonly float _moveToNextStepDelay = 2f;

        /// <summary>
        /// Not saved itself; _currentCampaignConfigName is saved and used to fetch the asset again
        /// on load. A null config is what makes the campaign inactive.
        /// </summary>
        private CampaignConfig _config;

        [SavegameSerialized]
        private CampaignStatistics _statistics;

        /// <summary>
        /// Can equal the step count for a moment, when GoToStep passes the last step just before it
        /// completes the campaign.
        /// </summary>
        [SavegameSerialized]
        private int _currentStepIndex;
        
        [SavegameSerialized]
        private bool _campaignCompleted;

        [SavegameSerialized]
        private string _currentCampaignConfigName;
        
        /// <summary>
        /// Counts up to _completedRecheckDelay between objective checks.
        /// </summary>
        private float _completedRecheckTimer;
        /// <summary>
        /// Counts up to _moveToNextStepDelay once every objective of the current step is complete.
        /// </summary>
        private float _moveToNextStepTimer;
        /// <summary>
        /// Set by TryMoveToNextStep and cleared by LoadStep, so each step advance leaves the
        /// waiting state.
        /// </summary>
        private bool _movingToNextStep;
        public bool campaignIsActive
        {
            get { return _isActive; }
        }
        private bool _isActive { get { return _config != null; } }

        private readonly List<HelpPanelEntry> _enabledHelpEntries = new List<HelpPanelEntry>();

        /// <summary>
        /// True when the category lies within any listed category; a null or empty list enables
        /// nothing.
        /// </summary>
        public bool CategoryIsEnabledForContract(ProductCategory category)
        {
            if (contractEnabledCategories != null)
                foreach (var cat in contractEnabledCategories)
                {
                    if (category.IsInCategory(cat))
                        return true;
                }
            return false;
        }

        public void CompleteCampaign()
        {
            // Logged before _config is cleared below, since the name is read from it.
            Debug.Log("Campaign completed: " + _config.campaignName);
            _campaignCompleted = true;
            DisableCampaignGui();
            DisableRestrictions();
            // Clearing the config makes _isActive false, so Update stops and later step calls do
            // nothing.
            _config = null;

            if (helpPanelViewModel)
            {
                helpPanelViewModel.EnableAllEntries();
            }
        }

        /// <summary>
        /// Advances one step at a time, so each skipped step still runs its custom behaviour and
        /// resets its objectives. The loop stops when the campaign completes, because completion
        /// clears the config. Example: at step 1 with stepIndex 4, steps 2, 3 and 4 are entered in
        /// turn.
        /// </summary>
        public void CompleteAllStepsTillIndex(int stepIndex)
        {
            while (_isActive && !_campaignCompleted && stepIndex > _currentStepIndex)
                GoToStep(_currentStepIndex + 1);
        }

        public void GoToNextCampaignStep()
        {
            // Ignored once the campaign is finished or when none is running.
            if (!_campaignCompleted && _config != null)
            {
                GoToStep(_currentStepIndex + 1);
            }
        }

        public void OpenHelpEntry(HelpPanelEntry entry)
        {
            helpPanelViewModel.gameObject.SetActive(true);
            helpPanelViewModel.OpenEntry(entry);
        }

        public void OnTransportRequestCompleted(TransportRequest transportRequest)
        {
            _statistics?.OnTransportRequestCompleted(transportRequest);
        }

        public bool RegionHasNeededResourcesForHeadquarters(Region region)
        {
            // Enforced only while a campaign runs, the flag is set and the config names a resource
            // node; otherwise every region passes, including null.
            if (_isActive && headquartersMustBePlacedInRegionWithResource && _config.resourceNodeForHeadquartersRestriction != null)
            {
                if (region == null)
                    return false;

                if (!region.IsResourceAvailable(_config.resourceNodeForHeadquartersRestriction.resourceProduct))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Unlike the resource check, this does not look at whether a campaign is active, only at
        /// the flag.
        /// </summary>
        public bool RegionHasNeededShopsForHeadquarters(Region region)
        {
            if (headquartersMustBePlacedInRegionWithThreeShops)
            {
                if (region == null)
                    return false;

                // A region with fewer than three shops fails only when some settlement on the map
                // has at least three. Example: if the largest settlement has two shops, every
                // non-null region passes.
                if (region.settlement.buildings.shops.Count < 3 && MapHasRegionWithThreeShops())
                    return false;
            }

            return true;
        }

        private void DisableCampaignGui()
        {
            campaignCanvas.SetActive(false);
            campaignPanel.gameObject.SetActive(false);
        }

        private void DisableRestrictions()
        {
            dynamicEventsRestricted = false;
            staticEventsRestricted = false;
            contractsRestricted = false;
            auctionsRestricted = false;
            headquartersMustBePlacedInRegionWithResource = false;
            headquartersMustBePlacedInRegionWithThreeShops = false;
        }

        /// <summary>
        /// Requires _config to be set. Statistics are created only if none were loaded, then
        /// initialised either way.
        /// </summary>
        private void Initialize(bool isLoadedFromSavegame)
        {
            if (_config == null)
            {
                Debug.LogError("Trying initialize campaign with null config");
                return;
            }

            if (_statistics == null)
            {
                _statistics = new CampaignStatistics();
            }

            _statistics.Initialize();

            _currentCampaignConfigName = _config.name;
            campaignCanvas.SetActive(true);

            // A loaded game resumes its saved step without GoToStep, so the step's custom
            // behaviour is not run again and objectives are not reset; Update rechecks them.
            if (isLoadedFromSavegame)
            {
                LoadStep(_currentStepIndex);
                UpdateStepPanel(_currentStepIndex);
            }
            else
            {
                GoToStep(_currentStepIndex);
            }

            Debug.Log("Campaign initialized: " + _config.campaignName);
        }

        /// <summary>
        /// Shared by loading and advancing: it drops any pending move, hides the help entries panel
        /// and unlocks help entries up to this step.
        /// </summary>
        private void LoadStep(int stepIndex)
        {
            _moveToNextStepTimer = 0;
            helpEntriesPanel.gameObject.SetActive(false);
            _movingToNextStep = false;
            _currentStepIndex = stepIndex;
            EnableHelpEntriesTillStep(stepIndex);
        }

        private void GoToStep(int stepIndex)
        {
            // Runs before the range check, so reaching past the last step still unlocks every help
            // entry before completion.
            LoadStep(stepIndex);

            // Example: with 5 steps, index 5 completes the campaign instead of reading steps[5].
            if (stepIndex > _config.steps.Length - 1)
            {
                CompleteCampaign();
                return;
            }

            var step = _config.steps[stepIndex];
            try
            {
                // Each objective is reset and checked at once, so one that is already met counts
                // as complete from the start of the step.
                step.InvokeCustomBehaviour();

                foreach (var objective in step.objectives)
                {
                    objective.Reset();
                    objective.CheckCompleted(_statistics);
                }

                UpdateStepPanel(stepIndex);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                Debug.LogError("Failed step: " + step.name + ". Skipping to next one.");
                // A step that throws is skipped by recursion to the next index; the same range
                // check ends the campaign when no steps remain.
                GoToStep(stepIndex + 1);
            }
        }

        private void UpdateStepPanel(int stepIndex)
        {
            campaignPanel.gameObject.SetActive(true);
            campaignPanel.SetStep(_config.steps[stepIndex]);
        }

        /// <summary>
        /// While a move is pending, objectives are not rechecked; the step only advances after the
        /// delay.
        /// </summary>
        private void Update()
        {
            if (!_isActive)
                return;

            if (_movingToNextStep)
            {
                _moveToNextStepTimer += Time.unscaledDeltaTime;
                if (_moveToNextStepTimer >= _moveToNextStepDelay)
                {
                    // GoToStep calls LoadStep, which clears _movingToNextStep and the timer, so
                    // the move happens once.
                    GoToStep(_currentStepIndex + 1);
                    if (stepCompletedAudioEvent.value != null)
                        SoundManager.instance.PlayOneShot(stepCompletedAudioEvent);
                }
                return;
            }

            // Objectives are polled every half second instead of every frame.
            _completedRecheckTimer += Time.unscaledDeltaTime;

            if (_completedRecheckTimer >= _completedRecheckDelay)
            {
                _completedRecheckTimer = 0f;
                var step = _config.steps[_currentStepIndex];

                bool objectiveCompleted = false;

                foreach (var objective in step.objectives)
                {
                    var oldCompleted = objective.isCompleted;
                    objective.CheckCompleted(_statistics);
                    // Only a change from incomplete to complete counts, so the sound plays once
                    // per objective even though checks repeat.
                    if (oldCompleted != objective.isCompleted && objective.isCompleted)
                        objectiveCompleted = true;
                }
                
                if (objectiveCompletedAudioEvent.value != null && objectiveCompleted)
                    SoundManager.instance.PlayOneShot(objectiveCompletedAudioEvent);

                TryMoveToNextStep(step);
            }
        }

        /// <summary>
        /// Any incomplete objective keeps the step open; a step with no objectives starts the move
        /// at once.
        /// </summary>
        private void TryMoveToNextStep(CampaignStep currentStep)
        {
            foreach (var objective in currentStep.objectives)
            {
                if (!objective.isCompleted)
                    return;
            }
            
            _moveToNextStepTimer = 0f;
            _movingToNextStep = true;
        }

        /// <summary>
        /// Rebuilds the list from scratch each time, collecting the associated entries of all
        /// objectives in steps 0 through stepIndex.
        /// </summary>
        private void EnableHelpEntriesTillStep(int stepIndex)
        {
            _enabledHelpEntries.Clear();
            // Clamped because GoToStep passes an index one past the last step when the campaign
            // ends.
            if (stepIndex >= _config.steps.Length)
                stepIndex = _config.steps.Length - 1;
            for (int i = 0; i <= stepIndex; i++)
            {
                foreach (var so in _config.steps[i].objectives)
                {
                    if (so.associatedEntry != null)
                        _enabledHelpEntries.Add(so.associatedEntry);
                }
            }
            
            helpPanelViewModel.SetEnabledEntries(_enabledHelpEntries);
        }

        private bool MapHasRegionWithThreeShops()
        {
            foreach (var settlement in SettlementManager.instance.settlements)
            {
                if (settlement.buildings.shops.Count >= 3)
                    return true;
            }

            return false;
        }

        protected override void Awake()
        {
            base.Awake();
            // The GUI starts hidden; Initialize shows the canvas only when a campaign is running.
            DisableCampaignGui();
            helpEntriesPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called once per game when savegame loaded or new game instantiated
        /// </summary>
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                Debug.Log("Loading campaign from save, config name: "+_currentCampaignConfigName+", completed: "+_campaignCompleted);
                // A completed campaign is never restored, so _config stays null and nothing more
                // happens.
                if (_campaignCompleted)
                    return;

                if (!string.IsNullOrEmpty(_currentCampaignConfigName))
                {
                    // If the saved name is missing from the game data, _config stays null and the
                    // campaign stays inactive.
                    _config = GameData.instance.GetAsset<CampaignConfig>(_currentCampaignConfigName);
                    if (_config == null)
                    {
                        Debug.LogError("Campaign not found in gdb! "+ _currentCampaignConfigName);
                    }
                }
            }
            else
            {
                // A new game starts from step 0 with every restriction cleared, whether or not a
                // campaign is enabled.
                _currentStepIndex = 0;
                _campaignCompleted = false;
                DisableRestrictions();
                var wp = GameParametersManager.instance.world;
                if (wp.campaignEnabled)
                {
                    _config = wp.campaign;
                }
            }

            if (_config != null)
            {
                Initialize(isLoadedFromSavegame);
            }
        }
    }
}
