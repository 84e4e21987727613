/*
 * Finds each type in the running assembly that implements ISavegameUpdater and is not marked to be
 * ignored, creates one instance of it, and hands the instances out grouped by the savegame version
 * they migrate. GetUpdaters builds the cache on its first call. InitializeCache filters the types,
 * and InitializeUpdater reads each type's version and order attribute and creates the instance.
 * Each version's list is then sorted by order, and the cached lists are copied into the caller's
 * dictionary on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Implementation of <see cref="ISavegameUpdaterLocator"/> that scans
    /// the main assembly for <see cref="ISavegameUpdater"/> implementations.
    /// 
    /// Must be decorated with the <see cref="SavegameUpdaterAttribute"/> to be loaded and
    /// contains all necessary information about the updater to be loaded at
    /// runtime.
    /// </summary>
    public class ReflectionBasedSavegameUpdaterLocator : ISavegameUpdaterLocator
    {
        /// <summary>
        /// Null until the first GetUpdaters call. It then maps a savegame version to its updaters,
        /// already sorted by order.
        /// </summary>
        private Dictionary<int, List<ISavegameUpdater>> _updaterCache;

        public void GetUpdaters(Dictionary<int, List<ISavegameUpdater>> updaters)
        {
            if (_updaterCache == null)
            {
                InitializeCache();
            }

            foreach (var kvp in _updaterCache)
            {
                // An entry for the same version already in the caller's dictionary is overwritten.
                // The caller receives the cached list objects themselves, so the same updater
                // instances are handed out every time.
                updaters[kvp.Key] = kvp.Value;
            }
        }

        private void InitializeCache()
        {
            _updaterCache = new Dictionary<int, List<ISavegameUpdater>>();

            // Holds each instance's order value only until the lists are sorted below.
            var updaterOrderMap = new Dictionary<ISavegameUpdater, int>();

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Type[] assemblyTypes = currentAssembly.GetTypes();

            foreach (var assemblyType in assemblyTypes)
            {
                // IsAssignableFrom is true for the interface itself, so the interface is excluded
                // explicitly.
                if (assemblyType == typeof(ISavegameUpdater))
                {
                    continue;
                }

                if (!typeof(ISavegameUpdater).IsAssignableFrom(assemblyType))
                {
                    continue;
                }

                // Check if the updater should be ignored
                var ignoreAttribute = ReflectionHelper.GetAttribute(
                    assemblyType,
                    typeof(IgnoreSavegameUpdaterAttribute),
                    inherit: false
                );
                // The base SavegameUpdater carries this mark. The check passes inherit: false so
                // that the classes derived from it are still loaded.
                if (ignoreAttribute != null)
                {
                    continue;
                }

                int version = 0;
                int order = 0;
                var updater = InitializeUpdater(assemblyType, out version, out order);
                // Null here means the type lacked SavegameUpdaterAttribute, and InitializeUpdater
                // has already logged which attribute was missing.
                if (updater == null)
                {
                    Debug.LogErrorFormat("Updater {0} could not be initialized and will be ignored.", assemblyType);
                    continue;
                }

                var updaterList = _updaterCache.GetSafe(version);
                updaterList.Add(updater);
                updaterOrderMap[updater] = order;
            }

            foreach (var updaterList in _updaterCache.Values)
            {
                // Sorts in ascending order. With orders 2 and 0 the comparison gives 2 - 0 = 2, so
                // the order-0 updater comes first. List.Sort is not stable, so updaters with equal
                // orders have no fixed sequence.
                updaterList.Sort((x, y) => updaterOrderMap[x] - updaterOrderMap[y]);
            }
        }

        private ISavegameUpdater InitializeUpdater(Type type, out int version, out int order)
        {
            version = 0;
            order = 0;

            var updaterAttribute = ReflectionHelper.GetAttribute(
                type,
                typeof(SavegameUpdaterAttribute),
                inherit: false
            ) as SavegameUpdaterAttribute;

            if (updaterAttribute == null)
            {
                Debug.LogErrorFormat(
                    "Updater {0} had no {1} attribute on it.",
                    type.FullName,
                    typeof(SavegameUpdaterAttribute).FullName
                );

                return null;
            }

            version = updaterAttribute.version;
            order = updaterAttribute.order;

            // Activator.CreateInstance needs a public parameterless constructor. If it throws, the
            // exception propagates out of InitializeCache and GetUpdaters.
            return (ISavegameUpdater)Activator.CreateInstance(type);
        }
    }
}
