using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// Class responsible for updating savegames by calling a subset of
    /// <see cref="ISavegameUpdater"/> instances provided by the locator.
    /// </summary>
    public class SavegameUpdaterSystem
    {
        /// <summary>
        /// Creates a new actor savegame updater based on the provided locator.
        /// </summary>
        /// <param name="locator">Savegame locator - can't be null.</param>
        public SavegameUpdaterSystem(ISavegameUpdaterLocator locator)
        {
            if (locator == null)
            {
                throw new ArgumentNullException("locator");
            }

            _locator = locator;
        }

        /// <summary>
        /// Updates a savegame using the various loaded savegame updaters.
        /// </summary>
        /// <param name="savegame">Savegame to update.</param>
        /// <returns>
        ///     True if successful, false if not.
        /// </returns>
        public bool UpdateSavegame(Savegame savegame)
        {
            // A save that already matches the target version skips the locator scan and is
            // reported as a success.
            int currentVersion = savegame.savegameVersion;
            int targetVersion = GameVersion.Get().savegameVersion;
            if (currentVersion == targetVersion)
            {
                return true;
            }

            if (currentVersion > targetVersion)
            {
                Debug.LogErrorFormat(
                    "Cannot update version {0} greater than target version {1}.",
                    currentVersion,
                    targetVersion
                );

                return false;
            }

            Debug.LogFormat(
                "Updating savegame from version {0}. Target version {1}.",
                currentVersion,
                targetVersion
            );

            var updaters = new Dictionary<int, List<ISavegameUpdater>>();
            _locator.GetUpdaters(updaters);
            bool succeeded = true;

            // Each version from the current one up to, but not including, the target runs its
            // updaters. Versions with no updaters are skipped.
            for (;
                currentVersion < targetVersion;
                ++currentVersion)
            {
                List<ISavegameUpdater> updatersToInvoke;
                if (!updaters.TryGetValue(currentVersion, out updatersToInvoke))
                {
                    continue;
                }

                Debug.LogFormat("Updating from version {0}.", currentVersion);
                succeeded &= InvokeUpdaters(savegame, updatersToInvoke);
            }

            if (!succeeded)
            {
                return false;
            }

            Debug.LogFormat("Updating to version {0} completed successfully.", targetVersion);
            return true;
        }

        private bool InvokeUpdaters(Savegame savegame, List<ISavegameUpdater> updaters)
        {
            bool succeeded = true;
            Stopwatch sw = new Stopwatch();
            foreach (var updater in updaters)
            {
                var updaterName = updater.GetType().FullName;
                Debug.LogFormat("Invoking {0}.", updaterName);

                // A failing updater is logged and skipped; the migration goes on with the others
                // and then returns false. Whatever it had already changed stays in place.
                try
                {
                    sw.Start();
                    updater.UpdateSavegame(savegame);
                    // Only updaters that finish are recorded, so OnWorldReady is never called on
                    // one that failed.
                    _invokedUpdaters.Add(updater);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Exception thrown by {0}.", updaterName);
                    Debug.LogException(e);
                    succeeded = false;
                }
                finally
                {
                    sw.Stop();
                }

                // Elapsed milliseconds are converted to seconds for the log, for example 1500 ms
                // is logged as 1.5.
                Debug.LogFormat("{0} completed in {1} seconds.", updaterName, sw.ElapsedMilliseconds * 0.001f);
                sw.Reset();
            }
            return succeeded;
        }

        /// <summary>
        /// Invokes OnWorldReady on all the invoked updaters. 
        /// </summary>
        public void OnWorldReady()
        {
            foreach (var updater in _invokedUpdaters)
            {
                updater.OnWorldReady();
            }
            // The list is cleared so a later load does not call OnWorldReady again on these
            // updaters.
            _invokedUpdaters.Clear();
        }

        private ISavegameUpdaterLocator _locator;

        private List<ISavegameUpdater> _invokedUpdaters = new List<ISavegameUpdater>();
    }
}
