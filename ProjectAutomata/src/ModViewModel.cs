/*
 * Adapts one ModInstance for the mod list UI: it reads name, description and version from the
 * mod's description and rebuilds the dependency list on each SetModel. Enabling or disabling goes
 * through ModLoader, which persists the choice, and then raises enabledChanged so the manager can
 * flag a restart.
 */
namespace ProjectAutomata {
    #region Usings

    using System;
    using System.Collections.Generic;

    #endregion  // Usings

    public class ModViewModel {

        public ModInstance modModel { get; private set; }

        public bool isFirstMod { get; set; }
        public bool isLastMod { get; set; }
        public string name => desc.name;
        public string description => desc.description;
        public string version => desc.versionString;
        public List<DependencyViewModel> dependencies { get; } = new List<DependencyViewModel>();
        public bool hasDependencies => dependencies.Count > 0;
        public bool isCompatibleWithGameVersion => true;
        public bool isEnabled => modModel.isEnabled;
        /// <summary>
        /// Mods with dependencies can't be moved, since their place comes from dependency sorting
        /// and SetModOrder doesn't save it.
        /// </summary>
        public bool canMoveUp => !hasDependencies && !isFirstMod;
        public bool canMoveDown => !hasDependencies && !isLastMod;

        public event Action<ModViewModel, bool> enabledChanged;
        
        private ModDesc desc => modModel.description;
        
        /// <summary>
        /// The dependency list reflects what OrderMods has resolved so far, and is empty before
        /// that.
        /// </summary>
        public void SetModel(ModInstance modModel) {
            this.modModel = modModel;

            dependencies.Clear();
            foreach(var dependency in this.modModel.dependencies) {
                dependencies.Add(new DependencyViewModel(dependency));
            }
        }

        public void SetEnabledState(bool enabled) {
            if (enabled) {
                ModLoader.instance.EnableMod(modModel);
            } else {
                ModLoader.instance.DisableMod(modModel);
            }
            enabledChanged?.Invoke(this, enabled);
        }

        public void ToggleEnabledState() {
            SetEnabledState(!modModel.isEnabled);
        }
    }
}
