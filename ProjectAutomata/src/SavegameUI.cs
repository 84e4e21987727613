/*
 * Drives the savegame list screen: OnEnable starts a background scan of stored saves and turns
 * each path and header into a SavegameUIEntry with a formatted local time, and Update moves the
 * finished result into savegames on the main loop. The selection is held in selectedEntry and
 * copied onto each entry's isSelected every frame. Loading goes through LoadGame, which checks the
 * game module, the save format version and the mods, and may pass through a confirmation dialog
 * before _LoadGame switches module if needed and starts the game. Saving, overwriting, deleting
 * and purging all end by calling OnEnable to rescan.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
    public class SavegameUI : MonoBehaviour
    {
        public SavegameUIEntry[] savegames;
        public SavegameUIEntry selectedEntry;
        public EasyDialog dialog;
        public MainMenuDialogConfig dialogs;
        /// <summary>
        /// Pending scan started by OnEnable; Update takes its result and sets this back to null, so
        /// a non-null value means a scan whose result has not yet been taken up.
        /// </summary>
        public Task<SavegameUIEntry[]> loadingTask;

        public bool hasSelected => selectedEntry != null;

        /// <summary>
        /// True only while a scan is still running; it turns false as soon as the task completes,
        /// even before Update has copied the result into savegames.
        /// </summary>
        public bool isLoading => loadingTask != null && !loadingTask.IsCompleted;

        public void OnEnable()
        {
            // The list is emptied first, so the old entries are not shown while the new scan runs.
            // In each scan result, obj1 is the file path and obj2 is the header.
            savegames = new SavegameUIEntry[0];
            loadingTask = SavegameStorage.GetAllSavegames().ContinueWith(task => task.Result.Select(s =>
            {
                // The header timestamp counts seconds from the base Utils.GetTimestamp writes it
                // with (DateTime.MinValue plus 1970 years), so it is read back from the same base.
                System.DateTime utcTime = System.DateTime.MinValue.AddYears(1970).AddSeconds(s.obj2.timestamp);
                System.DateTime localTime;
                // If the local conversion throws, the UTC value is shown instead, so one bad
                // header does not fail the whole scan.
                try
                {
                    localTime = utcTime.ToLocalTime();
                }
                catch
                {
                    localTime = utcTime;
                }

                // timeString has a three-letter month, a two-digit day, a four-digit year and a
                // 24-hour hour:minute.
                return new SavegameUIEntry
                {
                    header = s.obj2,
                    path = s.obj1,
                    timeString = localTime.ToString("MMM dd, yyyy HH:mm")
                };
            }).ToArray());

            // savegames was just set to an empty array, so this check is true on every call and
            // the selection is cleared each time the screen is enabled or rescanned.
            if (!savegames.Contains(selectedEntry))
            {
                SetSavegameEntry(null);
            }
        }

        public void SetSavegameEntry(SavegameUIEntry entry)
        {
            selectedEntry = entry;
        }

        /// <summary>
        /// A first click selects an entry. A second click on the same instance loads it, and the
        /// selection is then set again either way. The comparison is by reference, so a rescanned
        /// copy of the same save does not match.
        /// </summary>
        public void SetSavegameEntryAndLoadGameWhenAlreadySet(SavegameUIEntry entry)
        {
            if (ReferenceEquals(selectedEntry, entry))
            {
                LoadGame(entry);
            }

            SetSavegameEntry(entry);
        }

        public void Update()
        {
            // Every frame all flags are cleared and only the selected entry is marked, so at most
            // one entry shows as selected, even after the list is replaced.
            foreach (SavegameUIEntry entry in savegames)
            {
                entry.isSelected = false;
            }

            if (selectedEntry != null)
            {
                selectedEntry.isSelected = true;
            }

            // Result is read only after IsCompleted, so this does not block the frame. The task is
            // dropped afterwards so the same result is not copied again.
            if (loadingTask != null && loadingTask.IsCompleted)
            {
                savegames = loadingTask.Result;
                loadingTask = null;
            }
        }

        public void LoadLatestSavegame()
        {
            var allSavegames = SavegameStorage.GetAllSavegames();
            // Runs its own scan instead of reading savegames, so it does not depend on OnEnable's
            // scan having been taken up by Update.
            allSavegames.Wait(System.TimeSpan.FromSeconds(10d));
            // If there are no saves, nothing is loaded.
            if (!allSavegames.Result.Any())
            {
                return;
            }
            // The newest save is the one with the largest header timestamp; its header and path go
            // straight into LoadGame without building a UI entry.
            var latest = allSavegames.Result.OrderByDescending(t => t.obj2.timestamp).FirstOrDefault();
            LoadGame(latest.obj2, latest.obj1);
        }

        public void LoadGame(SavegameUIEntry entry)
        {
            LoadGame(entry.header, entry.path);
        }

        public void LoadGame(SavegameHeader header, string savegamePath)
        {
            var repository = CachedManagerBehaviour<GameModuleRepository>.instance;
            string currentModuleId = repository.currentModule.id;
            // A header with no module id is treated as belonging to the default module.
            string moduleId = string.IsNullOrEmpty(header.module) ? repository.defaultModule.id : header.module;

            if (currentModuleId != moduleId)
            {
                GameModule currentModule = repository.currentModule;
                GameModule module = repository.GetModule(moduleId);
                // A module mismatch stops here if the target module is unknown (logged) or
                // DlcManager refuses it. In the refusal case the dialog's confirm action is empty,
                // so neither option loads the save.
                if (!module)
                {
                    Debug.LogError("Could not find game module of type: " + moduleId);
                    return;
                }

                if (!DlcManager.CanLoadGameModule(module))
                {
                    var config = dialogs.loadedSavegameMissingModule;
                    dialog.Open(
                        string.Format(config.title, savegamePath),
                        string.Format(config.body, currentModule.displayName, module.displayName),
                        config.option1,
                        config.option2,
                        () => { },
                        null);
                    return;
                }
            }

            int version = header.saveFormatVersion;
            // Accepted formats are 200 to 299 and anything from 2000 up. For example, 150 and 1500
            // go to the outdated dialog, while 250 and 2003 pass. The outdated dialog still lets
            // the player confirm and load.
            if (version < 2000 && (version < 200 || version > 299))
            {
                _LoadGameOutdated(savegamePath, moduleId, dialogs.loadOutdatedSavegame, dialogs.loadOutdatedSavegame.body);
                return;
            }

            var missingMods = new List<SavegameHeader.ModEntryInfo>();
            var outdatedMods = new List<SavegameHeader.ModEntryInfo>();
            // When no ModLoader instance exists, null is passed as the loaded mod list.
            SavegameHelper.CheckMods(header, CachedManagerBehaviour<ModLoader>.instance?.loadedMods, missingMods, outdatedMods);

            // Missing mods are reported before outdated ones, so a save with both shows only the
            // missing-mods dialog. Confirming either dialog still loads the save.
            if (missingMods.Count > 0)
            {
                string body = string.Format(dialogs.loadedSavegameMissingMods.body, ModListToString(missingMods));
                _LoadGameOutdated(savegamePath, moduleId, dialogs.loadedSavegameMissingMods, body);
                return;
            }

            if (outdatedMods.Count > 0)
            {
                string body = string.Format(dialogs.loadedSavegameOutdatedMods.body, ModListToString(outdatedMods));
                _LoadGameOutdated(savegamePath, moduleId, dialogs.loadedSavegameOutdatedMods, body);
                return;
            }

            _LoadGame(savegamePath, moduleId);
        }

        public void OverwriteGame(SavegameUIEntry entry)
        {
            Debug.Log("Overriding savegame " + entry.path);
            entry.header.timestamp = Utils.GetTimestamp();
            // The file is written under the entry's header name, with a freshly created header and
            // the current world from SavegameManager. Waiting lets the save finish before OnEnable
            // rescans.
            SavegameStorage.SaveSavegame(entry.header.name, ManagerBehaviour<SavegameManager>.instance.CreateSavegame(), SavegameHeader.Create(entry.header.name));
            SavegameStorage.WaitSavingCompleted();
            OnEnable();
        }

        public void CreateSavegame(string name)
        {
            // Names must match exactly, including case. An existing match is selected and sent to
            // the overwrite confirmation instead of being saved a second time.
            SavegameUIEntry existing = savegames.FirstOrDefault(s => s.header.name == name);
            if (existing != null)
            {
                SetSavegameEntry(existing);
                InGameOverwriteSavegame();
                return;
            }

            Savegame savegame = ManagerBehaviour<SavegameManager>.instance.CreateSavegame();
            SavegameStorage.SaveSavegame(name, savegame, SavegameHeader.Create(name));
            SavegameStorage.WaitSavingCompleted();
            OnEnable();
        }

        public void DeleteSavegame(SavegameUIEntry entry)
        {
            // The file is removed by its path and the list is rebuilt. A deleted selected entry
            // goes away with it, because OnEnable clears the selection.
            File.Delete(entry.path);
            OnEnable();
        }

        public void PurgeSavegames()
        {
            MainMenuDialogConfig.DialogConfig config = dialogs.deleteAllSavegames;
            // Nothing is purged unless the first option is confirmed; the second action does
            // nothing.
            dialog.Open(config.title, config.body, config.option1, config.option2, () =>
            {
                SavegameStorage.PurgeAllSavegames();
                OnEnable();
            }, () => { });
        }

        public void InGameLoadSavegame()
        {
            MainMenuDialogConfig.DialogConfig config = dialogs.loadSavegameInGame;
            dialog.Open(config.title, config.body, config.option1, config.option2, () =>
            {
                // selectedEntry is read when the dialog is confirmed, not when it is opened.
                LoadGame(selectedEntry);
            }, () => { });
        }

        public void InGameOverwriteSavegame()
        {
            MainMenuDialogConfig.DialogConfig config = dialogs.overwriteSavegame;
            dialog.Open(config.title, config.body, config.option1, config.option2, () =>
            {
                // As with loading, the entry overwritten is whichever is selected at the moment of
                // confirmation.
                OverwriteGame(selectedEntry);
            }, () => { });
        }

        private string ModListToString(IEnumerable<SavegameHeader.ModEntryInfo> modList)
        {
            // Entries are joined as name (version) with a bare comma: mods A at 1.0 and B at 2.1
            // give "A (1.0),B (2.1)".
            return string.Join(",", modList.Select(m => m.name + " (" + m.versionString + ")"));
        }

        private void _LoadGameOutdated(string savegamePath, string moduleId, MainMenuDialogConfig.DialogConfig dialog, string body)
        {
            // The parameter named dialog shadows the field, so the field is reached through
            // this.dialog. Confirming loads the save despite the warning; cancelling does nothing.
            this.dialog.Open(dialog.title, body, dialog.option1, dialog.option2, () =>
            {
                _LoadGame(savegamePath, moduleId);
            }, () => { });
        }

        private void _LoadGame(string savegamePath, string moduleId)
        {
            GameModule module = CachedManagerBehaviour<GameModuleRepository>.instance.GetModule(moduleId);
            // If the save needs a different module, MainMenu loads that module first and the save
            // is started from its callback; otherwise the save starts at once.
            if (CachedManagerBehaviour<GameModuleRepository>.instance.currentModule != module)
            {
                CachedManagerBehaviour<MainMenu>.instance.LoadGameModule(module, () =>
                {
                    _LoadGame(savegamePath);
                });
                return;
            }

            _LoadGame(savegamePath);
        }

        private void _LoadGame(string savegamePath)
        {
            Debug.Log("Loading savegame " + savegamePath);
            // Staging comes before StartGame, so the file to load is already set when the game
            // starts.
            WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(savegamePath));
            CachedManagerBehaviour<MainMenu>.instance.StartGame();
        }

        public class SavegameUIEntry
        {
            /// <summary>
            /// NonSerialized keeps path out of serialization of the entry.
            /// </summary>
            [System.NonSerialized]
            public string path;
            public SavegameHeader header;
            public bool isSelected;
            public string timeString;

            public override string ToString()
            {
                // The file path serves as the entry's text form.
                return path;
            }
        }
    }
}
