/*
 * On Start, shows or hides groups of GameObjects in a context window according to the context
 * object. Each module decides visibility in order: an ownership check, then an optional
 * inspector-wired query whose answer replaces that result, then a town-center fallback. Each of
 * the module's GameObjects is then further gated on the context carrying a component that matches
 * one of the listed type names.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class ContextBasedModuleSelector : ContextBasedUIBehaviour
    {
        [Serializable]
        public class Module
        {
            public GameObject[] moduleGameobjects;
            /// <summary>
            /// Full type names, resolved against this class's assembly only; an empty array matches
            /// any context.
            /// </summary>
            public string[] types;
            public bool onlyIfBuildingOwnedByPlayer;

            [GameDataObjectProperty(typeof(Building))]
            public Building[] onlyIfBuildingOwnedByPlayerExceptions;
            public bool showOnTownCenter;
            /// <summary>
            /// When set, a listed type matches only a component of exactly that type; otherwise
            /// derived types and implementers match too.
            /// </summary>
            public bool noInheritance;
            public ContextBasedModuleSelectorQueries.Query tabEnabledQuery;
        }

        public Module[] modules;
        public TabsController tabsController;

        /// <summary>
        /// A single result object is reused for every module; each query overwrites tabEnabled
        /// before it is read.
        /// </summary>
        private readonly ContextBasedModuleSelectorQueries.QueryResult _tabEnabledQueryResult = new ContextBasedModuleSelectorQueries.QueryResult();

        public void Start()
        {
            foreach (var module in modules)
            {
                var isVisible = true;
                var buildingCandidate = master.context.GetComponent<Building>();
                var components = master.context.GetComponents<MonoBehaviour>().Select(c => c.GetType()).ToArray();

                if (module.onlyIfBuildingOwnedByPlayer)
                {
                    // Hidden when the context has no Building, or when another actor controls it
                    // and its prefab isn't in the exception list.
                    if (buildingCandidate == null || buildingCandidate.GetControlledBy() != Player.activeActor && !module.onlyIfBuildingOwnedByPlayerExceptions.Contains(buildingCandidate.prefab))
                    {
                        isVisible = false;
                    }
                }

                // Only persistent, inspector-assigned listeners count. The query's answer replaces
                // the ownership result, so it can re-show a module hidden above.
                if (module.tabEnabledQuery != null && module.tabEnabledQuery.GetPersistentEventCount() > 0)
                {
                    module.tabEnabledQuery.Invoke(_tabEnabledQueryResult);
                    isVisible = _tabEnabledQueryResult.tabEnabled;
                }

                // Town centers get the module even when the checks above hid it.
                if (module.showOnTownCenter && !isVisible)
                {
                    isVisible = master.context.GetComponent<TownCenter>() != null;
                }

                foreach (var go in module.moduleGameobjects)
                {
                    var containsCorrectType = module.types.Length == 0;

                    foreach (var type in module.types)
                    {
                        foreach (var component in components)
                        {
                            var componentTypeFromString =
                                typeof(ContextBasedModuleSelector).Assembly.GetType(type);
                            if ((module.noInheritance && componentTypeFromString == component)
                                || (!module.noInheritance && componentTypeFromString.IsAssignableFrom(component)))
                            {
                                containsCorrectType = true;
                                break;
                            }
                        }

                        if (containsCorrectType)
                        {
                            break;
                        }
                    }

                    // Both the module's visibility and the per-type match must hold for the object
                    // to be active.
                    go.SetActive(isVisible & containsCorrectType);
                }
            }
        }
    }
}
