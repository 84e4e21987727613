/*
 * Opens a building panel when this object is clicked and remembers in saved data the module the
 * player last chose. When the panel opens, it subscribes to tab selection, then restores the saved
 * module or falls back to the configured default. Opening is refused while the window manager
 * disallows building panels, or under playerOwnedOnly when the building has another owner.
 */
using UI;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class OpenBuildingPanelOnClick : OpenContextBasedUIOnClick
    {
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule module;

        public bool playerOwnedOnly;

        /// <summary>
        /// Holds the asset name, not a reference, so the choice survives save and load and is
        /// resolved again through GameData.
        /// </summary>
        [SavegameSerialized]
        private string _lastSelectedModule;

        /// <summary>
        /// Runs on each Open, including when an already open window is reused.
        /// </summary>
        protected override void OnContextBasedUIOpened(ContextBasedUI ui)
        {
            base.OnContextBasedUIOpened(ui);

            var viewModel = ui.GetComponent<BuildingPanelViewModel>();
            if (viewModel)
            {
                viewModel.onTabSelectEvent += OnModuleSelect;
                if (!string.IsNullOrEmpty(_lastSelectedModule))
                {
                    var moduleToSelect = GameData.instance.GetAsset<BuildingPanelModule>(_lastSelectedModule);
                    if (moduleToSelect)
                    {
                        // Passing false keeps OnModuleSelect from treating the restore as a fresh
                        // choice.
                        viewModel.SelectModule(moduleToSelect, false);
                        return;
                    }
                }

                if (module)
                {
                    viewModel.SelectModule(module, false);
                }
            }
            else
            {
                Debug.LogError("Trying to show non Building Panel UI");
            }
        }

        protected override bool CanOpen()
        {
            if (!ManagerBehaviour<WindowManager>.instance.buildingPanelOpeningAllowed)
            {
                return false;
            }

            var buildingCandidate = GetComponent<Building>();
            // Objects without a Building component are not blocked by playerOwnedOnly.
            if (playerOwnedOnly && buildingCandidate && buildingCandidate.GetOwner() != Player.activeActor)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only user-driven selections are stored; programmatic selections pass false and leave the
        /// saved choice unchanged.
        /// </summary>
        private void OnModuleSelect(BuildingPanelModule module, bool userSelected)
        {
            if (userSelected)
            {
                _lastSelectedModule = module.name;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (alreadyExistingUI)
            {
                var viewModel = ui.GetComponent<BuildingPanelViewModel>();
                if (viewModel)
                {
                    viewModel.onTabSelectEvent -= OnModuleSelect;
                }
            }
        }
    }
}
