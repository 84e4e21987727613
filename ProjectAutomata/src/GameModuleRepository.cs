/*
 * Holds the game modules, indexes them by id when the singleton starts, and switches the current
 * module. A null module always stands for defaultModule, which must be set. SetModule checks DLC
 * ownership first, then enables the module's data manifests, reruns the game-data load callbacks,
 * reloads the current language and raises gameModuleChanged, in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class GameModuleRepository : PersistentManagerBehaviour<GameModuleRepository>
    {
        /// <summary>
        /// GameModule for newly started games.
        /// </summary>
        public GameModule defaultModule;

        /// <summary>
        /// Current module that is being used to play/designate.
        /// </summary>
        public GameModule currentModule { get; private set; }

        [SerializeField]
        [FormerlySerializedAs("modules")]
        private List<GameModule> _modules;

        /// <summary>
        /// Built from _modules in InitializeSingletonInstance, where a repeated id keeps the last
        /// module; GetModule depends on it, so that initialization must run first.
        /// </summary>
        private Dictionary<string, GameModule> _modulesById;

        /// <summary>
        /// Raised at the end of SetModule with the new module, after the data and the language have
        /// been reloaded.
        /// </summary>
        public event System.Action<GameModule> gameModuleChanged;

        public bool IsModuleCurrentlyActive(GameModule module)
        {
            GetDefaultModuleIfNull(ref module);
            return currentModule == module;
        }

        public GameModule GetModule(string id)
        {
            // A null or empty id gives null, which SetModule and the loader then replace with the
            // default module.
            if (string.IsNullOrEmpty(id))
                return null;

            if (_modulesById.TryGetValue(id, out GameModule module))
                return module;

            return null;
        }

        public void SetModule(string id)
        {
            // An unknown id gives null, so the default module is set instead.
            SetModule(GetModule(id));
        }

        public void SetModule(GameModule module)
        {
            GetDefaultModuleIfNull(ref module);
            if (!CanSetModule(module, logErrors: true))
                return;

            currentModule = module;

            // The manifests are enabled before the load callbacks run, and the language reload
            // comes after both.
            GameData.instance.EnableGameModuleManifests(currentModule);
            GameData.instance.OnGameDataLoaded();

            // Re-load language to do any changes that are theme dependent.
            if (I18n.instance.currentLanguage)
            {
                I18n.ReloadCurrentLanguage();
            }

            gameModuleChanged?.Invoke(module);
        }

        public bool CanSetModule(GameModule module, bool logErrors = false)
        {
            GetDefaultModuleIfNull(ref module);

            // Only DLC ownership is checked; when DlcManager refuses the module, this returns
            // false and logs the refusal if asked to.
            if (!DlcManager.CanLoadGameModule(module))
            {
                if (logErrors)
                    Debug.LogError("Attempted to load module without owning DLC.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false if the module was replaced with the default one because it was null.
        /// True is returned if 'module' was not null.
        /// </summary>
        public bool GetDefaultModuleIfNull(ref GameModule module)
        {
            if (module != null)
                return true;

            // With both module and defaultModule null there is nothing to fall back to, so this
            // throws.
            if (defaultModule == null)
                throw new System.InvalidOperationException("No default module!");

            module = defaultModule;
            return false;
        }

        protected override void InitializeSingletonInstance()
        {
            base.InitializeSingletonInstance();

            _modulesById = new Dictionary<string, GameModule>();
            foreach (var module in _modules)
            {
                _modulesById[module.id] = module;
            }
        }
    }
}
