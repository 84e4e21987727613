/*
 * Maps each data-driven ConstructionBarCommand to the handlers that run, enable, highlight and
 * show it on the construction bar, and builds the menu contents that those handlers open. Awake
 * registers every non-custom command and subscribes to menu and edit-mode events, and OnDestroy
 * removes the subscriptions. The open-menu handlers all go through ToggleMenu, which closes the
 * shown menu, decides whether the same command was clicked again, and records the command before
 * the caller fills new groups. _currentMenuCommand drives highlighting and help, while
 * _lastMenuCommand and the remembered network, tier and one-way flag feed the reopen and hotkey
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks;
using UI.BlueprintsPanel;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{

	/// <summary>
	/// Component that registers the built-in construction bar commands and fills the building,
	/// network, overpass and tunnel, terraforming and resource menus they open.
	/// </summary>
	[LocalizedType]
	public class ConstructionBarBuiltInBehaviours : MonoBehaviour, ILateWorldReadyListener
	{
		/// <summary>
		/// Icon used for buildings that require additional research to unlock, before accurate data is available.
		/// </summary>
		[SerializeField, FormerlySerializedAs("_buildingMissingIcon")]
		private Sprite _teaserBuildingPlaceholderIcon = null;

		/// <summary>
		/// Icon and tooltip for the extra state-connection entry that the networks menu appends
		/// when the scenario allows placing state connections.
		/// </summary>
		[SerializeField]
		private ThemedSprite _placeStateConnectionIcon = null;
		[SerializeField, TextArea]
		private string _placeStateConnectionTooltip = "Add or Remove State Connections";
		private string _blueprintsMenuName = "Blueprints";

		/// <summary>
		/// View model whose menu is opened, closed and filled with groups here; its open and close
		/// notifications clear _currentMenuCommand.
		/// </summary>
		public ConstructionBarViewModel constructionBar;

		/// <summary>
		/// Fallback for ExecuteLastOpenMenuCommand when no usable last command exists.
		/// </summary>
		[GameDataObjectProperty(typeof(ConstructionBarCommand))]
		public ConstructionBarCommand defaultOpenMenuCommand;

		/// <summary>
		/// The category fields below are the roots that the matching open-menu commands pass to
		/// OpenBuildingMenu; prototypeFacilitiesCategory is also excluded from the factories menu.
		/// </summary>
		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory administrativeCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory factoriesCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory farmsCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory gatherersCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory logisticsCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory pollutionCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory prototypeFacilitiesCategory;

		[GameDataObjectProperty(typeof(DataCategory), nameof(GameDataCategories.buildingCategories))]
		public DataCategory shopsCategory;

		/// <summary>
		/// Compared with built and placed prefabs so that building or placing the HQ is handled
		/// apart from other buildings.
		/// </summary>
		[GameDataObjectProperty(typeof(Building))]
		public Building hqBuilding;

		/// <summary>
		/// Executed on a new world, outside scenario editing, when the active player has no HQ yet.
		/// </summary>
		[FormerlySerializedAs("executeOnNewWorld")]
		[GameDataObjectProperty(typeof(ConstructionBarCommand))]
		public ConstructionBarCommand openAdministrativeMenuCommand;

		/// <summary>
		/// Executed on a new world when the scenario is being edited.
		/// </summary>
		[GameDataObjectProperty(typeof(ConstructionBarCommand))]
		public ConstructionBarCommand scenarioEditorOpenMenuCommand;

		/// <summary>
		/// These names become the group titles of the non-building menus; the bridges and tunnels
		/// names are joined into one title.
		/// </summary>
		public string bridgesMenuName;
		public string standardNetworksMenuName;
		public string tunnelsMenuName;
		public string terraformingMenuName;
		public string resourcesMenuName;

		/// <summary>
		/// Both sounds are optional, and ToggleMenu plays each one only when it is set.
		/// </summary>
		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent menuCloseAudioEvent;
		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent menuOpenAudioEvent;

		/// <summary>
		/// Bit flags for OpenBuildingMenu; DEFAULT has the value 3, both bits set.
		/// </summary>
		[FlagsAttribute]
		private enum BuildingMenuOptions: int
		{
			NONE = 0,
			INCLUDE_CHILDREN = 1 << 0,
			CREATE_CHILD_CATEGORIES = 1 << 1,
			DEFAULT = INCLUDE_CHILDREN | CREATE_CHILD_CATEGORIES,
		}

		private delegate IConstructionBarMenuEntry EntryFactoryFunc(ConnectivityNetworkUiConfig network, ConnectivityNetworkUiConfig.TierConfig tier);
		private delegate ConnectivityNetworkUiConfig.TierConfig[] TierGetterFunc(ConnectivityNetworkUiConfig network);

		/// <summary>
		/// The command whose menu is shown now; null while no menu is open, which is what
		/// IsMenuCommandActive and hasHelp check.
		/// </summary>
		private ConstructionBarCommand _currentMenuCommand;
		/// <summary>
		/// Unlike _currentMenuCommand, this is not cleared on close, so ExecuteLastOpenMenuCommand
		/// can reopen the previous menu.
		/// </summary>
		private ConstructionBarCommand _lastMenuCommand;

		// Store this for accessibility purposes (when using a keyboard shortcut to cycle through networks)
		private ConnectivityNetwork _networkToBuild;
		/// <summary>
		/// Refreshed each time connectivity build mode is enabled, together with _networkToBuild
		/// and _builtOneWayPath.
		/// </summary>
		private int _networkTierToBuild;
		private bool _builtOneWayPath;

		/// <summary>
		/// True only when help buttons are on, a menu is open, its command has help, and, for
		/// commands flagged showHelpOnAllLocked, no entry in any group of the menu is unlocked.
		/// </summary>
		public bool hasHelp => ManagerBehaviour<GameParametersManager>.instance.difficulty.showHelpButtons
			&& _currentMenuCommand
			&& (!_currentMenuCommand.showHelpOnAllLocked || !constructionBar.menu.groups.Any(g => g.entries.Any(e => !e.isLocked)))
			&& _currentMenuCommand?.help;

		/// <summary>
		/// Shows the help of the open menu's command; does nothing when no menu is open or the
		/// command has no help.
		/// </summary>
		public void ShowHelp()
		{
			HelpInfo help = _currentMenuCommand?.help;
			if (help)
				ManagerBehaviour<HelpManager>.instance.Show(help);
		}

		/// <summary>
		/// Hides the blueprints panel as well, so both are gone together.
		/// </summary>
		public void CloseCurrentBar()
		{
			BlueprintsPanel.instance.Hide();
			constructionBar.menu.Close();
		}

		/// <summary>
		/// Reuses the last opened menu only while that command is still visible and enabled,
		/// otherwise executes defaultOpenMenuCommand.
		/// </summary>
		public void ExecuteLastOpenMenuCommand()
		{
			var commandToExecute =
				(_lastMenuCommand != null && _lastMenuCommand.IsVisible() && _lastMenuCommand.IsEnabled())
					? _lastMenuCommand
					: defaultOpenMenuCommand;

			commandToExecute.Execute(false);
		}

		/// <summary>
		/// Commands are registered before the subscriptions. Connectivity build mode gets two
		/// handlers, and with standard C# events they run in subscription order, so the network
		/// choice is stored before the bar closes.
		/// </summary>
		private void Awake()
		{
			RegisterBuiltInCommands();
			constructionBar.menuOpenedOrClosed += OnConstructioBarMenuOpenedOrClosed;
			BuildingConstructionBarMenuEntryViewModel.built += OnBuilt;
			BuildModeConnectivityNetwork.instance.modeEnabled += OnConnectivityNetworkBuildModeEnabled;
			BuildBuildingMode.instance.modeEnabled += OnBuildModeEnabled;
			BuildModeConnectivityNetwork.instance.modeEnabled += OnEditModeEnabled;
			TerraformingEditMode.instance.modeEnabled += OnEditModeEnabled;
		}

		/// <summary>
		/// OnEscape returns true to mark the escape press as consumed only when a menu was open.
		/// </summary>
		private void Start()
		{
			ManagerBehaviour<EscapeControl>.instance.RegisterHandler(OnEscape, 300);
		}

		/// <summary>
		/// Singletons are tested before unsubscribing because they may already be destroyed when
		/// this component is.
		/// </summary>
		private void OnDestroy()
		{
			if (BuildModeConnectivityNetwork.instance)
			{
				BuildModeConnectivityNetwork.instance.modeEnabled -= OnConnectivityNetworkBuildModeEnabled;
			}
			BuildingConstructionBarMenuEntryViewModel.built -= OnBuilt;
			constructionBar.menuOpenedOrClosed -= OnConstructioBarMenuOpenedOrClosed;

			if (BuildBuildingMode.instance)
				BuildBuildingMode.instance.modeEnabled -= OnBuildModeEnabled;

			if (BuildModeConnectivityNetwork.instance)
				BuildModeConnectivityNetwork.instance.modeEnabled -= OnEditModeEnabled;

			if (TerraformingEditMode.instance)
				TerraformingEditMode.instance.modeEnabled -= OnEditModeEnabled;
		}

		/// <summary>
		/// Clearing on close means the next click on the same command opens its menu instead of
		/// closing it.
		/// </summary>
		private void OnConstructioBarMenuOpenedOrClosed(ConstructionBarMenuViewModel menu, bool isOpen)
		{
			if (!isOpen)
				_currentMenuCommand = null;
		}

		/// <summary>
		/// Walks every ConstructionBarCommand asset in the game data.
		/// </summary>
		private void RegisterBuiltInCommands()
		{
			ReadOnlyList<UnityEngine.Object> commands = GameData.instance.GetAssetsRO(typeof(ConstructionBarCommand));
			foreach (ConstructionBarCommand command in commands)
			{
				// Commands with a custom behaviour get no handlers here.
				if (command.behaviour != ConstructionBarCommandBehaviour.CUSTOM_BEHAVIOUR)
					RegisterCommand(command);
			}
		}

		/// <summary>
		/// Remembers the network, tier and one-way flag the player last built with, for the
		/// networks hotkey.
		/// </summary>
		private void OnConnectivityNetworkBuildModeEnabled(EditMode editMode)
		{
			_networkToBuild = BuildModeConnectivityNetwork.instance.network;
			_networkTierToBuild = BuildModeConnectivityNetwork.instance.tier;
			_builtOneWayPath = BuildModeConnectivityNetwork.instance.oneWay;
		}

		// Registers the methods that will be actually invoked when the player interacts with the UI elements that refer to the ConstructionBarCommands.
		private void RegisterCommand(ConstructionBarCommand command)
		{
			// Defaults for any behaviour: run nothing, enabled once the active player built the HQ
			// or the scenario forces it, highlighted while its menu is open, always visible. The
			// switch only replaces the handlers that differ.
			ExecuteCommandDelegate executeFunc = DoNothing;
			CommandIsEnanbled isEnabledFunc = DefaultIsEnabled;
			CommandIsActiveDelegate isCurrentFunc = IsMenuCommandActive;
			CommandIsVisibleDelegate commandIsVisibleFunc = Always;

			switch (command.behaviour)
			{
				// The administrative menu is enabled and visible only before the HQ is built, the
				// reverse of the default.
				case ConstructionBarCommandBehaviour.OPEN_ADMINISTRATIVE_BUILDINGS_MENU:
					executeFunc = ExecuteOpenAdministrativeMenuCommand;
					isEnabledFunc = AdministrativeMenuEnabled;
					commandIsVisibleFunc = AdministrativeMenuEnabled;
					break;
				case ConstructionBarCommandBehaviour.OPEN_FACTORIES_MENU:
					executeFunc = ExecuteOpenFactoriesMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_FARMS_MENU:
					executeFunc = ExecuteOpenFarmsMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_GATHERERS_MENU:
					executeFunc = ExecuteOpenGatherersMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_LOGISTICS_MENU:
					executeFunc = ExecuteOpenLogisticsBuildingsMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU:
					executeFunc = ExecuteOpenNetworksMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_PROTOTYPE_FACILITIES_MENU:
					executeFunc = ExecuteOpenPrototypeFacilitiesMenuCommand;
					break;
				case ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU:
					executeFunc = ExecuteOpenTerraformingMenuCommand;
					isEnabledFunc = TerraformingMenuCommandIsEnabled;
					break;
				// Demolish and eyedropper are highlighted while their mode runs, not while a menu
				// is open.
				case ConstructionBarCommandBehaviour.START_DEMOLISH_MODE:
					executeFunc = ExecuteStartDemolishModeCommand;
					isCurrentFunc = IsStartDemolishModeCommandActive;
					isEnabledFunc = IsStartDemolishModeCommandEnabled;
					break;
				case ConstructionBarCommandBehaviour.START_EYEDROPPER_MODE:
					executeFunc = ExecuteStartEyedropperModeCommand;
					isCurrentFunc = IsStartEyedropperModeCommandActive;
					break;
				// Undo is never highlighted and is enabled only while there is something to undo.
				case ConstructionBarCommandBehaviour.UNDO:
					executeFunc = ExecuteUndoCommand;
					isEnabledFunc = IsUndoCommandEnabled;
					isCurrentFunc = Never;
					break;
				case ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU:
					executeFunc = ExecuteOpenPollutionBuildingsMenuCommand;
					commandIsVisibleFunc = IsPollutionEnabled;
					break;
				case ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU:
					executeFunc = ExecuteOpenOverpassesAndTunnelsMenuCommand;
					isEnabledFunc = OverpassesAndTunnelsCommandsEnabled;
					break;
				case ConstructionBarCommandBehaviour.START_QUERY_TOOL:
					executeFunc = ExecuteStartQueryToolsMenuCommand;
					isCurrentFunc = IsStartQueryToolCommandActive;
					break;
				case ConstructionBarCommandBehaviour.TOGGLE_BLUEPRINTS_MENU:
					executeFunc = ExecuteToggleBlueprintsMenuCommand;
					break;
				// Resource nodes and shops are scenario-editor tools, hidden and disabled outside
				// editing.
				case ConstructionBarCommandBehaviour.OPEN_RESOURCE_NODES_MENU:
					executeFunc = ExecuteOpenResourceNodesMenuCommand;
					isEnabledFunc = OnlyWhenEditingScenario;
					commandIsVisibleFunc = OnlyWhenEditingScenario;
					break;
				case ConstructionBarCommandBehaviour.OPEN_SHOPS_MENU:
					executeFunc = ExecuteOpenShopsMenuCommand;
					isEnabledFunc = OnlyWhenEditingScenario;
					commandIsVisibleFunc = OnlyWhenEditingScenario;
					break;
				// Keeps DoNothing as its action and is only shown while editing a scenario.
				case ConstructionBarCommandBehaviour.EDIT_MODE_PLACEHOLDER:
					commandIsVisibleFunc = OnlyWhenEditingScenario;
					break;
			}

			// Passes the chosen handlers to the construction bar, which calls them for this
			// command.
			ConstructionBar.RegisterCommand(command, executeFunc, isEnabledFunc, isCurrentFunc, commandIsVisibleFunc);
		}

		private void DoNothing(ConstructionBarCommand command, bool fromHotkey)
		{

		}

		private void ExecuteOpenAdministrativeMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, administrativeCategory);
		}

		private void ExecuteOpenGatherersMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, gatherersCategory);
		}

		private void ExecuteOpenFarmsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, farmsCategory);
		}

		/// <summary>
		/// Factories is opened with the default options, so child categories get their own groups,
		/// but prototype facilities are left out because they have their own command. The pooled
		/// list goes back to the pool once OpenBuildingMenu has used it.
		/// </summary>
		private void ExecuteOpenFactoriesMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			List<DataCategory> excludeCategories = ListPool<DataCategory>.Get();
			excludeCategories.Add(prototypeFacilitiesCategory);
			OpenBuildingMenu(command, factoriesCategory, excludedCategories: excludeCategories);
			ListPool<DataCategory>.Return(excludeCategories);
		}

		private void ExecuteOpenPrototypeFacilitiesMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, prototypeFacilitiesCategory);
		}

		/// <summary>
		/// Logistics and pollution use INCLUDE_CHILDREN without CREATE_CHILD_CATEGORIES, so their
		/// child categories' buildings are merged into a single group under the root category.
		/// </summary>
		private void ExecuteOpenLogisticsBuildingsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, logisticsCategory, BuildingMenuOptions.INCLUDE_CHILDREN);
		}

		private void ExecuteOpenPollutionBuildingsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenBuildingMenu(command, pollutionCategory, BuildingMenuOptions.INCLUDE_CHILDREN);
		}

		private void ExecuteOpenShopsMenuCommand(ConstructionBarCommand command, bool fromhotkey)
		{
			OpenBuildingMenu(command, shopsCategory);
		}

		// Opens the Networks menu, or from the hotkey starts or cycles the network to build.
		private void ExecuteOpenNetworksMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			// Logs the command name on each execution.
			Debug.Log($"Executed command {command.name}");
			// A click, or a hotkey before any network was ever built, opens the menu; only the
			// hotkey with a remembered network skips the menu.
			if (!fromHotkey || !_networkToBuild)
				OpenStandardNetworksMenu(command);
			else
			{
				// The cycle branch runs only while build mode is on and still uses the remembered
				// network and tier.
				BuildModeConnectivityNetwork buildMode = BuildModeConnectivityNetwork.instance;
				// If we are currently building a connectivity path, cycle to the "next" one.
				if (buildMode.enabled && buildMode.tier == _networkTierToBuild && buildMode.network == _networkToBuild)
				{
					// Locked entries are skipped so the cycle only visits usable ones; the entries
					// are created fresh by the iterator on each call.
					var networks = GetConnectivityNetworkGroups().Where(g => !g.isLocked).ToList();
					int indexOfCurrentActive = networks.FindIndex(g => g.isActive);
					// Wraps around: with 4 unlocked entries and the active one at index 3, (3 + 1)
					// % 4 = 0 picks the first, and with no active entry FindIndex gives -1, so 0
					// again.
					StandardNetworkConstructionBarMenuEntryViewModel nextActiveTier = networks[(indexOfCurrentActive + 1) % networks.Count];
					// With a single unlocked entry the next entry is the active one itself, and
					// nothing is invoked.
					if (!nextActiveTier.isActive)
						nextActiveTier.Invoke();
				}
				// If we are not building an connectivity network, just activate the one that user built with last.
				else
				{
					// Looks for the entry that matches the remembered network, tier and one-way
					// flag, to borrow its display name.
					var networkToInvoke = GetConnectivityNetworkGroups().ToList()
						.Find(g => g.network.network == _networkToBuild && (g.tier.tier == _networkTierToBuild && g.isOneWay == _builtOneWayPath));
					// Starts build mode directly with the remembered settings; "Error" is used as
					// the name only when no entry matched.
					buildMode.PrepareAndStartMode(_networkToBuild, networkToInvoke?.name ?? "Error", _networkTierToBuild, _builtOneWayPath);
				}
			}
		}

		private void ExecuteOpenOverpassesAndTunnelsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenOverpassesAndTunnelsMenu(command);
		}

		private void ExecuteStartDemolishModeCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			DemolishBuildMode.instance.StartMode();
		}

		private void ExecuteOpenTerraformingMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			OpenTerraformingMenu(command);
		}

		private void ExecuteOpenResourceNodesMenuCommand(ConstructionBarCommand command, bool fromhotkey)
		{
			OpenResourcesMenu(command);
		}

		/// <summary>
		/// Toggles the query tool on and off rather than only opening it.
		/// </summary>
		private void ExecuteStartQueryToolsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			QueryToolUI queryTool = ManagerBehaviour<QueryToolUI>.instance;
			queryTool.active = !queryTool.active;
		}

		private void ExecuteStartEyedropperModeCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			BuildEyedropperMode.instance.StartMode();
		}

		private void ExecuteUndoCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			ManagerBehaviour<BuildModeUndo>.instance.UndoLastAction();
		}

		private void ExecuteToggleBlueprintsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
		{
			BlueprintsPanel.instance.Toggle(this);
		}

		// Returns true if this is the command used to open the currently-shown menu.
		private bool IsMenuCommandActive(ConstructionBarCommand command)
		{
			// Compares by reference with the command that ToggleMenu last opened.
			return _currentMenuCommand == command;
		}

		private bool IsStartDemolishModeCommandActive(ConstructionBarCommand command)
		{
			return DemolishBuildMode.instance.enabled;
		}

		private bool IsStartQueryToolCommandActive(ConstructionBarCommand command)
		{
			return ManagerBehaviour<QueryToolUI>.instance.active;
		}

		private bool IsStartEyedropperModeCommandActive(ConstructionBarCommand command)
		{
			return BuildEyedropperMode.instance.enabled;
		}

		#region Construction Bar Is Enabled Or Is Visible Funcs Region

		/// <summary>
		/// Enabled once the active player built the HQ; the scenario can force any command enabled,
		/// which every enable check here also honours.
		/// </summary>
		private bool DefaultIsEnabled(ConstructionBarCommand command)
		{
			return ActivePlayerBuiltHq(command) || ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		/// <summary>
		/// False when the active actor is not an IPlayer, unless the scenario forces it.
		/// </summary>
		private bool AdministrativeMenuEnabled(ConstructionBarCommand command)
		{
			return ActivePlayerDidNotBuildHqYet(command) || ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		private bool OverpassesAndTunnelsCommandsEnabled(ConstructionBarCommand command)
		{
			return ActivePlayerBuiltHq(command) || ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads (HQ built &amp;&amp; demolish allowed)
		/// || forced by the scenario.
		/// </summary>
		private bool IsStartDemolishModeCommandEnabled(ConstructionBarCommand command)
		{
			return ActivePlayerBuiltHq(command) && ManagerBehaviour<DemolishManager>.instance.AllowDemolish() ||
			       ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		private bool TerraformingMenuCommandIsEnabled(ConstructionBarCommand command)
		{
			return ActivePlayerBuiltHq(command) || ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		/// <summary>
		/// Depends only on the undo history, not on the HQ.
		/// </summary>
		private bool IsUndoCommandEnabled(ConstructionBarCommand command)
		{
			return ManagerBehaviour<BuildModeUndo>.instance.canUndo ||
			       ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		/// <summary>
		/// Used for visibility: the pollution menu shows only when pollution intensity is above
		/// zero or the scenario forces it.
		/// </summary>
		private bool IsPollutionEnabled(ConstructionBarCommand command)
		{
			return ManagerBehaviour<GameParametersManager>.instance.difficulty.pollutionIntensity > 0f ||
				ManagerBehaviour<ScenarioManager>.instance.ConstructionBarCommandIsAlwaysEnabled(command);
		}

		/// <summary>
		/// Both HQ checks return false when the active actor is not an IPlayer, so neither one
		/// holds for a non-player actor.
		/// </summary>
		private bool ActivePlayerBuiltHq(ConstructionBarCommand command)
		{
			return Player.activeActor is IPlayer player && player.hqBuilt;
		}

		private bool ActivePlayerDidNotBuildHqYet(ConstructionBarCommand command)
		{
			return Player.activeActor is IPlayer player && !player.hqBuilt;
		}

		/// <summary>
		/// Never and Always take the command only to fit the delegate shape.
		/// </summary>
		private bool Never(ConstructionBarCommand command)
		{
			return false;
		}
		private bool Always(ConstructionBarCommand command)
		{
			return true;
		}

		/// <summary>
		/// Used as both the enable and the visibility check of the scenario-only tools.
		/// </summary>
		private bool OnlyWhenEditingScenario(ConstructionBarCommand command)
		{
			return ManagerBehaviour<ScenarioManager>.instance.isEditing;
		}
		#endregion

		// Handles all the Building-related menus: Administrative, Gatherers, Factories, etc.
		private void OpenBuildingMenu(ConstructionBarCommand command, DataCategory buildingCategory,
			BuildingMenuOptions options = BuildingMenuOptions.DEFAULT, 
			List<DataCategory> excludedCategories = null, bool allowToggle = true)
		{
			// Stops here when the click closed the already-open menu, or when allowToggle is false
			// and some menu is open.
			if (!ToggleMenu(command, allowToggle))
				return;

			// Gathers every entry created across all groups, for the BuildMenuOpenEvent sent at
			// the end.
			var entryViewModels = ListPool<BuildingConstructionBarMenuEntryViewModel>.Get();

			// For each of the building categories in the .asset file.
			IEnumerable<DataCategory> categories =
				GameData.instance
					.GetAssetsRO(typeof(DataCategory), GameDataCategories.buildingCategories)
					.OfType<DataCategory>();

			// Groups appear in ascending uiOrder of their categories.
			var sortedCategories = categories.OrderBy(c => c.uiOrder).ToList();

			foreach (DataCategory category in sortedCategories)
			{

				// Check if some categories should be excluded from the menu.
				if (excludedCategories != null && excludedCategories.Contains(category))
					continue;

				// A category passes when it is the root, or when INCLUDE_CHILDREN is set and it
				// lies inside the root. Example: Logistics with INCLUDE_CHILDREN keeps a child
				// category here.
				bool includeChildren = (options & BuildingMenuOptions.INCLUDE_CHILDREN) != 0;

				if (category != buildingCategory
				    && (!includeChildren || !category.IsInCategory(buildingCategory)))
					continue;

				// Without CREATE_CHILD_CATEGORIES every child is then dropped, so only the root
				// builds a group; the else branch below fills it with buildings from the root and
				// all its children.
				bool createChildCategories = (options & BuildingMenuOptions.CREATE_CHILD_CATEGORIES) != 0;

				// In some cases, the child categories should not be shown in the game menu.
				if (category != buildingCategory && !createChildCategories)
					continue;

				List<Building> buildingsInMenu = ListPool<Building>.Get();
				// With child groups, each category lists only the assets filed directly under it.
				if (createChildCategories)
				{
					buildingsInMenu = GameData.instance.GetAssets(category, buildingsInMenu);
				}
				else
				{
					// Scans every building, skipping ones with no category, and keeps those whose
					// category lies inside this one.
					ReadOnlyList<UnityEngine.Object> allBuildings = GameData.instance.GetAssetsRO(typeof(Building));
					foreach (Building building in allBuildings)
					{
						if (building.category && building.category.IsInCategory(category))
							buildingsInMenu.Add(building);
					}
				}

				// Remove buildings that player can't build so no empty category entries appear
				buildingsInMenu.RemoveAll(b => !ManagerBehaviour<BuildingManager>.instance.CanBuild(b));

				// A category whose buildings all failed CanBuild gets no group at all.
				if (buildingsInMenu.Count == 0)
					continue;

				 // Groups are added in the loop order, so the menu follows the uiOrder sort.
				 var constructionBarMenuEntryGroup = constructionBar.menu.AddGroup(category.categoryName);

				 foreach (Building building in buildingsInMenu)
				 {
					 var entryViewModel = new BuildingConstructionBarMenuEntryViewModel(building, _teaserBuildingPlaceholderIcon);
					 constructionBarMenuEntryGroup.AddEntry(entryViewModel);
					 entryViewModels.Add(entryViewModel);
				 }
			}

			// Listeners receive the command and every created entry, even when no group was added;
			// the pooled list is returned right after the dispatch.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new BuildMenuOpenEvent(command, entryViewModels));

			ListPool<BuildingConstructionBarMenuEntryViewModel>.Return(entryViewModels);
		}
		/// <summary>
		/// Closes the open menu once the built building's prefab is the HQ; other buildings leave
		/// it open.
		/// </summary>
		private void OnBuilt(Building building)
		{
			if (building.prefab != hqBuilding)
				return;

			constructionBar.menu.Close();
		}

		private void OpenStandardNetworksMenu(ConstructionBarCommand command)
		{
			OpenConnectivityNetworksMenu(command, standardNetworksMenuName);
		}

		/// <summary>
		/// Opens one group that holds an entry for each network tier and one-way variant, in the
		/// order the iterator yields them.
		/// </summary>
		private void OpenConnectivityNetworksMenu(ConstructionBarCommand command, string groupName)
		{
			if (!ToggleMenu(command))
				return;

			// The state-connection entry, when allowed, is appended after all network entries.
			var standardNetworksGroup = constructionBar.menu.AddGroup(groupName);

			foreach (StandardNetworkConstructionBarMenuEntryViewModel vm in GetConnectivityNetworkGroups())
				standardNetworksGroup.AddEntry(vm);

			if(ManagerBehaviour<ScenarioManager>.instance.CanPlaceStateConnections())
				standardNetworksGroup.AddEntry(new StateConnectionConstructionBarMenuEntryViewModel(_placeStateConnectionIcon, _placeStateConnectionTooltip));
		}

		/// <summary>
		/// Lazy iterator: entries are made while the caller enumerates, and the pooled list is
		/// returned only when the enumeration runs to its end.
		/// </summary>
		private IEnumerable<StandardNetworkConstructionBarMenuEntryViewModel> GetConnectivityNetworkGroups()
		{
			// load each connectivity network in the repo, creating a separate button for each of the tiers
			List<ConnectivityNetworkUiConfig> networks = GameData.instance.GetAssets<ConnectivityNetworkUiConfig>();

			// Networks are sorted by uiOrder before their entries are yielded.
			networks.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

			foreach (ConnectivityNetworkUiConfig network in networks)
			{
				// for each tier, create an entry that will connect through it
				foreach (var tier in network.tiers)
					yield return new StandardNetworkConstructionBarMenuEntryViewModel(network, tier);

				// special case for one-way network
				if(network.oneWay.enabled)
					yield return new OneWayConstructionBarMenuEntryViewModel(network);
			}
			// A network with three tiers and one-way enabled yields four entries: its three tiers
			// in array order, then the one-way entry.
			ListPool<ConnectivityNetworkUiConfig>.Return(networks);
		}

		/// <summary>
		/// Single group whose title joins the bridges and tunnels names.
		/// </summary>
		private void OpenOverpassesAndTunnelsMenu(ConstructionBarCommand command)
		{
			if (!ToggleMenu(command))
				return;

			string groupName = $"{bridgesMenuName} & {tunnelsMenuName}";
			var standardNetworksGroup = constructionBar.menu.AddGroup(groupName);

			foreach (ConnectivityNetworkConstructionBarMenuEntryViewModel vm in GetOverpassesAndTunnelsMenuGroups())
				standardNetworksGroup.AddEntry(vm);
		}

		/// <summary>
		/// Two passes over the same sorted networks, so all bridge entries come before any tunnel
		/// entry; like the networks iterator, it returns the pooled list only after full
		/// enumeration.
		/// </summary>
		private IEnumerable<ConnectivityNetworkConstructionBarMenuEntryViewModel> GetOverpassesAndTunnelsMenuGroups()
		{
			// load each connectivity network in the repo, creating a separate button for each of the tiers
			List<ConnectivityNetworkUiConfig> networks = GameData.instance.GetAssets<ConnectivityNetworkUiConfig>();

			networks.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

			foreach (ConnectivityNetworkUiConfig network in networks)
			{
				// for each bridge tier, create an entry that will build it
				foreach (ConnectivityNetworkUiConfig.TierConfig tier in network.bridgeTiers)
					yield return new OverpassesConstructionBarMenuEntryViewModel(network, tier);

				// The one-way bridge uses the network's last tier, so tiers must be non-empty
				// here; an empty array would make the index -1 and throw IndexOutOfRangeException.
				if (network.oneWay.enabled)
				{
					var newViewModel = new OverpassesConstructionBarMenuEntryViewModel(network,
						network.tiers[network.tiers.Length - 1], network.oneWayBridges);
					yield return newViewModel;
				}
			}

			// The tunnel pass repeats the bridge pattern: one entry per tunnel tier, then a
			// one-way tunnel on the last tier.
			foreach (ConnectivityNetworkUiConfig network in networks)
			{
				// for each tunnel tier, create an entry that will build it
				foreach (ConnectivityNetworkUiConfig.TierConfig tier in network.tunnelTiers)
					yield return new TunnelConstructionBarMenuEntryViewModel(network, tier, WormholeType.TUNNEL);
				
				if (network.oneWay.enabled)
				{
					var newViewModel = new TunnelConstructionBarMenuEntryViewModel(network,
						network.tiers[network.tiers.Length - 1], WormholeType.TUNNEL, network.oneWayTunnels);
					yield return newViewModel;
				}
			}
			ListPool<ConnectivityNetworkUiConfig>.Return(networks);
		}

		/// <summary>
		/// Lists resource nodes in asset order, without sorting.
		/// </summary>
		private void OpenResourcesMenu(ConstructionBarCommand command)
		{
			if (!ToggleMenu(command))
				return;

			var resourcesGroup = constructionBar.menu.AddGroup(resourcesMenuName);

			List<ResourceNode> resources = GameData.instance.GetAssets<ResourceNode>();
			foreach (ResourceNode resource in resources)
			{
				// Only resources flagged for the scenario resources bar get an entry.
				if (resource.showInScenarioResourcesBar)
				{
					resourcesGroup.AddEntry(new ResourcesActionConstructionBarMenuEntryViewModel(resource));
				}
			}
			ListPool<ResourceNode>.Return(resources);
		}

		/// <summary>
		/// Actions are sorted by uiOrder before the group is filled.
		/// </summary>
		private void OpenTerraformingMenu(ConstructionBarCommand command)
		{
			if (!ToggleMenu(command))
				return;

			var terraformingMenuGroup = constructionBar.menu.AddGroup(terraformingMenuName);
			var assets = GameData.instance.GetAssets<TerraformingAction>();
			assets.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
			foreach (var terraformingAction in assets)
			{
				// Scenario-only actions are hidden during normal play.
				if (terraformingAction.scenarioEditingOnly && !ManagerBehaviour<ScenarioManager>.instance.isEditing)
					continue;

				terraformingMenuGroup.AddEntry(new TerraformingActionConstructionBarMenuEntryViewModel(terraformingAction));
			}
			ListPool<TerraformingAction>.Return(assets);
		}

		// Returns true when it opens a new menu.
		private bool ToggleMenu(ConstructionBarCommand command, bool allowToggle = true)
		{
			// With allowToggle false, an open menu is never replaced or closed by this call.
			if (!allowToggle && constructionBar.menu.isOpen)
				return false;

			// Taken before Close, so the result does not depend on whether closing reports through
			// menuOpenedOrClosed, whose handler clears _currentMenuCommand.
			bool isActiveCategory = _currentMenuCommand == command;
			constructionBar.menu.Close();

			// Clicking the command whose menu is open acts as a close: e.g. Farms open and Farms
			// clicked gives close sound, null current, false. Farms open and Factories clicked
			// gives an empty opened menu and true.
			if (isActiveCategory)
			{
				if (menuCloseAudioEvent)
					SoundManager.instance.PlayOneShot(menuCloseAudioEvent, null, GameOptions.soundUiVolume);

				_currentMenuCommand = null;
				return false;
			}

			// Both are set, but only _currentMenuCommand is cleared on close.
			_currentMenuCommand = command;
			_lastMenuCommand = command;
			constructionBar.menu.Open();

			if (menuOpenAudioEvent)
				SoundManager.instance.PlayOneShot(menuOpenAudioEvent, null, GameOptions.soundUiVolume);

			return true;
		}

		/// <summary>
		/// Placing anything other than the HQ closes the bar, so the administrative menu stays open
		/// while the HQ is placed.
		/// </summary>
		private void OnBuildModeEnabled(EditMode editMode)
		{
			if (editMode is BuildBuildingMode buildBuildingMode)
			{
				// Placing anything other than the HQ prefab closes the bar and the blueprints
				// panel.
				if (buildBuildingMode.currentPrefab != hqBuilding)
				{
					CloseCurrentBar();
				}
			}
		}

		private void OnEditModeEnabled(EditMode editMode)
		{
			CloseCurrentBar();
		}

		/// <summary>
		/// Returns true when the press closed an open menu, false when there was nothing to close.
		/// </summary>
		private bool OnEscape()
		{
			if (constructionBar.menu.isOpen)
			{
				CloseCurrentBar();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only on a freshly created world; a loaded savegame keeps its own bar state.
		/// </summary>
		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			// A loaded savegame ends the method here with no menu opened.
			if (isLoadedFromSavegame)
				return;

			if (ManagerBehaviour<ScenarioManager>.instance.isEditing)
			{
				scenarioEditorOpenMenuCommand.Execute(false);
			}
			else
			{
				// No menu is opened when there is no active IPlayer or the HQ already exists.
				IPlayer player = Player.activeActor as IPlayer;
				if (player == null || player.hqBuilt)
					return;

				openAdministrativeMenuCommand.Execute(false);
			}
		}
	}
}
