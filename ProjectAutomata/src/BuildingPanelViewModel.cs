/*
 * Backs a building's info panel by resolving the Building on the window's context object. It
 * exposes bindable state such as ownership, the enabled flag, notifications, settlement text,
 * efficiency and pin or minimize, and turns button presses into calls on that building and on
 * global managers. Panel module assets are loaded once in Awake and sorted by uiOrder. On each
 * context change, and whenever Update sees a module's applicability flip, InitializeModules
 * discards the old content and builds one tab view model plus one hidden content instance for each
 * module that accepts the building. Tab and module selection both end in SetContent, which swaps
 * the visible content and raises onTabSelectEvent and a BuildingModuleOpenEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    public class BuildingPanelViewModel : MonoBehaviour
    {
        /// <summary>
        /// Raised by SetContent with the module being shown and whether a user action chose it;
        /// selections made by InitializeModules pass false, and so do those made by
        /// OpenBuildingPanelOnClick.
        /// </summary>
        public event Action<BuildingPanelModule, bool> onTabSelectEvent;

        public ContextBasedUI window => _window.Get(this);
		public RectTransform content;
		public AnimationSet contentAnimation;
		public List<BuildingCategory> buildingLocationToHide;
        private LazyComponentRef<ContextBasedUI> _window;
        private LazyComponentRef<Headquarters> _headquarters;
        private LazyComponentRef<BuildingRequirementController> _requirements;
        private LazyComponentRef<IBuildingPanelHeaderImageProvider> _headerProvider;
        /// <summary>
        /// _modules holds every panel module asset in uiOrder. _activeModules is the subset that
        /// applies to the current building, in the same order as tabs. _moduleToContent maps each
        /// active module asset to its instantiated content and doubles as the membership test in
        /// SelectModule and TrySelectModule.
        /// </summary>
        private readonly List<BuildingPanelModule> _modules = new List<BuildingPanelModule>();
        private readonly List<BuildingPanelModule> _activeModules = new List<BuildingPanelModule>();
        private readonly Dictionary<BuildingPanelModule, GameObject> _moduleToContent = new Dictionary<BuildingPanelModule, GameObject>();

        public List<BuildingPanelTabViewModel> tabs { get; } = new List<BuildingPanelTabViewModel>();

        public WindowController windowController => _windowController.Get(this);
        /// <summary>
        /// True only when the transport visualization manager exists and is currently showing this
        /// very building; ToggleTransporViz uses it to choose between hiding and showing.
        /// </summary>
        public bool showTransportViz => building && ManagerBehaviour<TransportVisualizationManager>.instance?.building == building;

        public bool minimized { get; private set; }

        /// <summary>
        /// Returns null while there is no window or context, otherwise the Building on the context,
        /// cached in _building. The private accessors below read _building directly, so they return
        /// null until this getter has run at least once.
        /// </summary>
        public Building building
        {
            get
            {
                if (!context)
                {
                    return null;
                }

                return _building ?? (_building = context.GetComponent<Building>());
            }
        }

        public bool buildingOwnedByPlayer => building?.buildingOwner == Player.activeActor;

        /// <summary>
        /// Headquarters can't be toggled even when the player owns them.
        /// </summary>
        public bool canToggleBuilding => building && buildingOwnedByPlayer && !headquarters;

        /// <summary>
        /// Transport visualization is offered only for buildings that carry a warehouse, a
        /// warehouse client or a manual destination manager.
        /// </summary>
        public bool canShowTransportViz => building
                                           && (_warehouse.Get(building) != null
                                               || _warehouseClient.Get(building) != null
                                               || _manualDestinationManager.Get(building));

        /// <summary>
        /// Mirrors the building's UserEnabled state flag; the setter does nothing when there is no
        /// building.
        /// </summary>
        public bool buildingEnabled
        {
            get { return building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled); }
            private set
            {
                if (!building)
                    return;
                building.SetStateFlag(BuildingStateFlags.UserEnabled, value);
            }
        }

        /// <summary>
        /// The null-conditional makes a missing requirements controller compare as false, so a
        /// building without one never reports notifications.
        /// </summary>
        public bool hasNotifications
            => building
               && buildingOwnedByPlayer
               && requirements?.notificationCount > 0;

        /// <summary>
        /// Joins every notification message with a comma and a line break; for example the messages
        /// "A" and "B" give "A,\nB". Without notifications the result is empty.
        /// </summary>
        public string notifications =>
            hasNotifications ? 
                string.Join(",\n", requirements.notifications.Select(x => x.message)) 
                : string.Empty;

        public bool canToggleNotifications => buildingOwnedByPlayer && requirements;

        public bool notificationsEnabled
        {
            get { return requirements && requirements.notificationsEnabled; }
            set
            {
                if (!requirements)
                    return;

                requirements.notificationsEnabled = value;
            }
        }

        public bool pinned => window && window.isPinned;

        public Sprite headerImage => headerProvider?.GetHeaderImage() 
                                     ?? building?.buildingPanelHeaderImage;

        public string settlementName => settlement?.settlementName;
        public string settlementTier => settlement?.tier.tierName;
        public string settlementType => settlement?.type.settlementTypeName;

        /// <summary>
        /// Compares with == false so that a null building, which yields null, hides the settlement
        /// just as a category listed in buildingLocationToHide does; only a building outside those
        /// categories shows it.
        /// </summary>
        public bool showSettlement => building?.category.IsInAnyCategory(buildingLocationToHide) == false; 


        /// <summary>
        /// The module of the first tab flagged as selected, or null when no tab is.
        /// </summary>
        public BuildingPanelModule selectedModule => tabs.FirstOrDefault(t => t.selected)?.module;

        private GameObject _currentModuleContent;
        private GameObject context => window?.context;
        private BuildingPanelTabViewModel _selectedTab;
        private Headquarters headquarters 
            => _building  ? _headquarters.Get(_building) : null;

        private BuildingRequirementController requirements 
            => _building ? _requirements.Get(_building) : null;

        private IBuildingPanelHeaderImageProvider headerProvider 
            => _building ? _headerProvider.Get(_building) : null;

        private TileHighlight tileHighlight 
            => _building ? _tileHighlight.Get(_building) : null;

        private BuildingOutline outline 
            => _building ? _outline.Get(_building) : null;
        private LazyComponentRef<TileHighlight> _tileHighlight;
        private LazyComponentRef<BuildingOutline> _outline;

        private IBuildingEfficiency efficiency 
            => _building ? _efficiency.Get(_building) : null;
        private LazyComponentRef<IBuildingEfficiency> _efficiency;

        private SettlementBase settlement => building?.settlement;

        public bool hasEfficiencyValue => efficiency != null;
        public bool titleBarEfficiencyIndicatorVisible => hasEfficiencyValue && !minimized;

        /// <summary>
        /// Scales the efficiency value by 100 and rounds it, e.g. 0.856 gives 86; with no
        /// efficiency component the value is 0.
        /// </summary>
        public int efficiencyValue
            => Mathf.RoundToInt(100 * (efficiency?.efficiency ?? 0));

        private LazyComponentRef<IHelpProvider> _helpProvider;
        private Building _building;

        public bool hasBuildingHelp => _building ? _helpProvider.Get(_building)?.GetHelp() : false; 

        /// <summary>
        /// The flag is flipped before PlayToggleSounds so that it reads the new state and picks the
        /// matching on or off sound.
        /// </summary>
        public void ToggleBuilding()
        {
            buildingEnabled = !buildingEnabled;
            PlayToggleSounds();
        }

        /// <summary>
        /// The building's own BuildingToggleSounds clip for the new state takes priority and
        /// returns early. The category's toggle sound is used only when that component or clip is
        /// missing, and if neither exists nothing plays.
        /// </summary>
        private void PlayToggleSounds()
        {
            var overrideSounds = building.GetComponent<BuildingToggleSounds>();

            if (overrideSounds != null)
            {
                var overrideSound = buildingEnabled ? overrideSounds.onAudioEvent : overrideSounds.offAudioEvent;
                if (overrideSound)
                {
                    SoundManager.instance.PlayOneShot(overrideSound, null, GameOptions.soundUiVolume, 0);
                    return;
                }
            }
            
            if (building.category is BuildingCategory buildingCategory)
            {
                var sound = buildingEnabled ? buildingCategory.GetToggleOnAudioEvent() : buildingCategory.GetToggleOffAudioEvent();

                if (sound)
                {
                    SoundManager.instance.PlayOneShot(sound, null, GameOptions.soundUiVolume, 0);
                }
            }
        }

        public void ToggleNotifications()
        {
            notificationsEnabled = !notificationsEnabled;
        }

        public void TogglePin()
        {
            if (!window)
                return;

            window.SetPinned(!window.isPinned);
        }

        public void ToggleMinimized()
        {
            minimized = !minimized;
        }

        public void LookAtBuilding()
        {
            if (!building)
            {
                return;
            }

            // Uses the tile the building names as its look-at target when it has a provider,
            // otherwise the tile under its transform.
            var targetTile = building.GetComponent<ILookAtTargetProvider>()?.GetLookAtTargetTile() 
                             ?? Tile.GetIndex(building.transform.position);

            ManagerBehaviour<CameraManager>.instance?.LookAt(targetTile, LookAtMovementType.IMMEDIATE);

        }

        public void Close()
        {
            window?.CloseWindow();
        }

        public void SelectTab(BuildingPanelTabViewModel tab)
        {
            SelectTab(tab, true);
        }

        /// <summary>
        /// _selectedTab is reset before the loop, so a tab that isn't in tabs leaves every tab
        /// deselected and _selectedTab null, while the previously shown content stays active. The
        /// content animation restarts in every case.
        /// </summary>
        public void SelectTab(BuildingPanelTabViewModel tab, bool userSelected)
        {
            _selectedTab = null;
            foreach (var vm in tabs)
            {
                vm.selected = vm == tab;

                if (vm.selected)
                {
                    // Assigned before SetContent, because SetContent dispatches the
                    // BuildingModuleOpenEvent only when _selectedTab is non-null.
                    _selectedTab = vm;
                    SetContent(vm.module, userSelected);
                }
            }
            contentAnimation.Restart();
        }

        public void ShowBuildingHelp()
        {
            var helpProvider = _helpProvider.Get(building);

            // The help is shown only when the building's help provider returns a value that tests
            // true.
            if (helpProvider?.GetHelp())
            {
                ManagerBehaviour<HelpManager>.instance.Show(helpProvider.GetHelp());    
            }
        }

        public void ShowTabHelp()
        {
            if (_selectedTab == null) return;
            
            if (_selectedTab?.module.help)
            {
                ManagerBehaviour<HelpManager>.instance.Show(_selectedTab.module.help);   
            }
        }
        /// <summary>
        /// Unlike SelectTab, this method falls back to the first tab when the module isn't active
        /// for this building, and it never updates _selectedTab or restarts the content animation.
        /// The fallback reads tabs[0], so it relies on at least one tab existing.
        /// </summary>
        public GameObject SelectModule(BuildingPanelModule module, bool userSelected)
        {
            if (!_moduleToContent.ContainsKey(module))
            {
                module = tabs[0].module;
            }

            foreach (var vm in tabs)
            {
                vm.selected = vm.module == module;
            }

            return SetContent(module, userSelected);
        }

        public GameObject SelectModule(BuildingPanelModule module) => SelectModule(module, true);

        /// <summary>
        /// Returns false with a null instance rather than falling back when the module isn't
        /// active; otherwise it selects the module as a user selection.
        /// </summary>
        public bool TrySelectModule(BuildingPanelModule module, out GameObject moduleInstance)
        {
            if (!_moduleToContent.ContainsKey(module))
            {
                moduleInstance = null;
                return false;
            }

            moduleInstance = SelectModule(module);
            return true;
        }

        public bool TrySelectModule(BuildingPanelModule module) => TrySelectModule(module, out _);

        #region Private Methods

        /// <summary>
        /// The instance starts inactive under content and is keyed by the prefab asset, so lookups
        /// use the same references as tabs and _activeModules. Passing false to SetParent keeps the
        /// prefab's local layout.
        /// </summary>
        private void AddContent(BuildingPanelModule modulePrefab)
        {
            var content = Instantiate(modulePrefab).gameObject;
            content.SetActive(false);
            content.transform.SetParent(this.content, false);
            _moduleToContent[modulePrefab] = content;
        }

        /// <summary>
        /// Hides the previously shown instance before activating the new one, so at most one module
        /// content is active at a time. The module must already be a key in _moduleToContent, or
        /// the dictionary indexer throws.
        /// </summary>
        private GameObject SetContent(BuildingPanelModule module, bool userSelected)
        {
            if (_currentModuleContent)
            {
                _currentModuleContent.SetActive(false);
            }

            _currentModuleContent = _moduleToContent[module];
            _currentModuleContent.SetActive(true);

            onTabSelectEvent?.Invoke(module, userSelected);

            if (_selectedTab != null)
            {
                var moduleOpenEvent = new BuildingModuleOpenEvent(this, 
                    module, _currentModuleContent, userSelected);
                
                ManagerBehaviour<EventDispatcher>
                    .instance
                    .DispatchEvent(moduleOpenEvent);
            }

            return _currentModuleContent;
        }

        #endregion

        private void OnContextChanged()
        {
            InitializeModules();
        }

        /// <summary>
        /// selectedTabIndex lets UpdateModules reuse the previous tab position across a rebuild; an
        /// index at or past the new tab count leaves nothing selected.
        /// </summary>
        private void InitializeModules(int selectedTabIndex = 0)
        {
            // Cleanup
            foreach (var module in _moduleToContent)
            {
                // Unity defers Destroy to the end of the frame, but the dictionary is cleared
                // right below, so the old instances are no longer reachable from this panel.
                Destroy(module.Value);
            }
            _activeModules.Clear();
            _moduleToContent.Clear();
            tabs.Clear();

            for (var moduleIndex = 0; moduleIndex < _modules.Count; moduleIndex++)
            {
                var module = _modules[moduleIndex];
                if (module.IsModuleForBuilding(building))
                {
                    _activeModules.Add(module);
                }
            }

            for (var i = 0; i < _activeModules.Count; i++)
            {
                var module = _activeModules[i];
                tabs.Add(new BuildingPanelTabViewModel(module));
                AddContent(module);
            }

            if (selectedTabIndex < tabs.Count)
            {
                SelectTab(tabs[selectedTabIndex], false);
            }
        }

        /// <summary>
        /// Runs every frame from Update and rebuilds only when some module's IsModuleForBuilding
        /// answer disagrees with whether it currently has a tab. The selected tab's index is
        /// reused, not its module, and it falls back to 0 when the selected module no longer
        /// applies. The break ends the scan because the rebuild has already re-evaluated every
        /// module.
        /// </summary>
        private void UpdateModules()
        {
            for (var moduleIndex = 0; moduleIndex < _modules.Count; moduleIndex++)
            {
                var module = _modules[moduleIndex];
                var isModuleForBuilding = module.IsModuleForBuilding(building);
                var alreadyShowingTab = _activeModules.Contains(module);
                if (isModuleForBuilding && !alreadyShowingTab
                    || !isModuleForBuilding && alreadyShowingTab)
                {
                    var selectedIndex = 0;
                    if (_selectedTab != null)
                    {
                        selectedIndex = tabs.IndexOf(_selectedTab);
                        if (!_selectedTab.module.IsModuleForBuilding(building))
                        {
                            selectedIndex = 0;
                        }
                    }

                    InitializeModules(selectedIndex);
                    break;
                }
            }
        }

        private void Awake()
        {
            // Tab order comes from this sort, because every rebuild walks _modules from front to
            // back.
            GameData.instance.GetAssets(_modules);
            _modules.Sort((x, y) => x.uiOrder - y.uiOrder);

            // For an active prefab, Awake runs inside Instantiate. This subscription is therefore
            // in place before ContextBasedUI.Open calls Initialize, whose onContextChanged builds
            // the first set of tabs.
            window.onContextChanged += OnContextChanged;
        }

        /// <summary>
        /// OnEnable can run inside Instantiate, before ContextBasedUI.Open assigns the context, so
        /// on first open this later call is the one that can find the building's outline and
        /// visualizer.
        /// </summary>
        private void Start()
        {
            ShowOutlineAndLogistic(isVisible:true);
        }

        private void OnEnable()
        {
            ShowOutlineAndLogistic(isVisible:true);
        }

        /// <summary>
        /// Hiding on disable pairs with the show in OnEnable, so a hidden panel leaves no outline
        /// or logistic overlay behind.
        /// </summary>
        private void OnDisable()
        {
            ShowOutlineAndLogistic(isVisible:false);
        }

        /// <summary>
        /// The outline is looked up through the cached _building, while the logistic visualizer
        /// goes through building; each step is skipped when its component is missing.
        /// </summary>
        private void ShowOutlineAndLogistic(bool isVisible)
        {
            if (outline)
            {
                outline.ToggleHighlight(isVisible, isVisible);
            }
            
            if (logisticVisualizer)
            {
                if (isVisible)
                    logisticVisualizer.Show();
                else
                    logisticVisualizer.Hide();
            }
        }

        /// <summary>
        /// Toggles the shared manager: if it is showing this building it hides, otherwise it
        /// switches to this building, replacing whatever was shown before.
        /// </summary>
        public void ToggleTransporViz()
        {
            if (!ManagerBehaviour<TransportVisualizationManager>.instance 
                || !canShowTransportViz)
                return;

            if (showTransportViz)
            {
                ManagerBehaviour<TransportVisualizationManager>.instance.HideTransport();
                return;
            }

            ManagerBehaviour<TransportVisualizationManager>.instance.ShowTransport(building);
        }

        private void Update()
        {
            UpdateModules();
        }

        /// <summary>
        /// The transport visualization is hidden only when it belongs to this building, so another
        /// panel's visualization stays up.
        /// </summary>
        private void OnDestroy()
        {
            tileHighlight?.HideTilehighlight();
            
            if (ManagerBehaviour<TransportVisualizationManager>.instance?.building == building)
            {
                ManagerBehaviour<TransportVisualizationManager>.instance?.HideTransport();
            }
        }

        private LazyComponentRef<Warehouse> _warehouse;
        private LazyComponentRef<IWarehouseClient> _warehouseClient;
        private LazyComponentRef<ManualDestinationManager> _manualDestinationManager;
        private LazyComponentRef<WindowController> _windowController;
        private LazyComponentRef<LogisticVisualizer> _logisticVisualizer;

        /// <summary>
        /// Resolved through building rather than _building, so it can populate the cache itself.
        /// </summary>
        public LogisticVisualizer logisticVisualizer
            => building ? _logisticVisualizer.Get(building) : null;
    }
}
