/*
 * Unity component base that owns a priority-ordered list of localizers and reapplies translations
 * at Start and on every I18n language change. Subclasses supply DoLocalize and the entries to
 * export. For each target, the first localizer whose CanLocalize accepts it does the work.
 * GetExportedKeys gathers translatable text, and the static helpers write, read and merge
 * tab-separated files with one key, length limit and text per line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    public abstract class LocalizationTable : MonoBehaviour
    {
        /// <summary>
        /// Resolved lazily against this component; GetExportedKeys treats a missing table as a
        /// limit of 0.
        /// </summary>
        LazyComponentRef<LocalizationLengthPatternTable> _maxLengthTable;

        protected LocalizationLengthPatternTable maxLengthTable
        {
            get { return _maxLengthTable.Get(this); }
        }

        [SerializeField]
        bool _dontDestroyOnLoad;

        /// <summary>
        /// Built once by InitializeLocalizers and then reused. GetLocalizerFor iterates this list,
        /// so it must run after InitializeLocalizers.
        /// </summary>
        List<ILocalizer> _localizers;

        public virtual void Localize()
        {
            InitializeLocalizers();
            DoLocalize();
        }

        protected virtual void InitializeLocalizers()
        {
            if (_localizers != null) { return; }
            _localizers = new List<ILocalizer>();
            AddLocalizers(_localizers);
            // Sorts by descending priority (y minus x). Localizers at priority 0 come before the
            // GenericLocalizer-derived one at short.MinValue, so its broad attribute check is
            // consulted last.
            _localizers.Sort((x, y) => Localizer.GetPriority(y) - Localizer.GetPriority(x));
        }

        protected virtual void AddLocalizers(List<ILocalizer> localizers)
        {
            localizers.Add(new MainMenuDialogsLocalizer());
            localizers.Add(new MainMenuOptionsLocalizer());
            localizers.Add(new ParameterizedBindingLocalizer());
            localizers.Add(new ParameterizedTooltipLocalizer());
            localizers.Add(new TextMeshProLocalizer());
            localizers.Add(new TooltipLocalizer());
            localizers.Add(new MonoBehaviourGenericLocalizer());
            localizers.Add(new WorldEventManagerViewModelLocalizer());
            localizers.Add(new BudgetTimelineViewModelLocalizer());
        }

        protected abstract void DoLocalize();

        protected virtual ILocalizer GetLocalizerFor(object obj)
        {
            if (obj == null) { return null; }
            var unityObject = obj as Object;
            if (unityObject && !unityObject) { return null; }

            // Returns the first match in priority order, or null when no localizer accepts the
            // object.
            foreach (var localizer in _localizers)
            {
                if (localizer.CanLocalize(obj)) { return localizer; }
            }

            return null;
        }

        void Awake()
        {
            if (!_dontDestroyOnLoad) { return; }

            // The count includes this instance, so a count above one means another copy exists and
            // this GameObject is removed.
            int numTablesAlreadyLoaded = FindObjectsOfType(GetType()).Length;
            if (numTablesAlreadyLoaded > 1)
            {
                Destroy(gameObject);
                return;
            }

			// We need to un-parent first, otherwise the DontDestroyOnLoad method will
			// give Unity issues
            transform.SetParent(null);
			DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so each language change reruns
            // Localize on this table.
            I18n.instance.languageChanged += OnLanguageChanged;
            Localize();
        }

        void OnDestroy()
        {
            // Skips unsubscribing when no I18n instance is alive.
            if (I18n.instance)
            {
                I18n.instance.languageChanged -= OnLanguageChanged;
            }
        }

        void OnLanguageChanged(Language language)
        {
            Localize();
        }

        protected abstract IEnumerable<LocalizationTableEntry> GetExportedEntries();

        [ContextMenu("Export")]
        protected void Export()
        {
        }

        string GetExportedFilePath(string path, string keyGroup, string suffix)
        {
            // Drops the extension and appends the group and suffix, so "loc/strings.csv" with
            // group "ui" and suffix "new" gives "strings - ui - new.txt" in the "loc" folder.
            string exportedFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path));
            if (!string.IsNullOrEmpty(keyGroup)) { exportedFilePath += " - " + keyGroup; }
            if (!string.IsNullOrEmpty(suffix)) { exportedFilePath += " - " + suffix; }
            exportedFilePath += ".txt";
            return exportedFilePath;
        }

        static void WriteToAndOpenFile(string path, IEnumerable<ExportedLanguageKey> keys, FileMode mode)
        {
            using (var file = File.Open(path, mode))
            {
                // Seeking to the end makes every write append to any existing content.
                file.Seek(0, SeekOrigin.End);
                using (var writer = new StreamWriter(file))
                {
                    foreach (var key in keys)
                    {
                        if (string.IsNullOrEmpty(key.value)) { continue; }

                        string length = string.Empty;
                        // A length of zero or below means no limit and is written as "Infinity".
                        // ReadExistingFile cannot parse that text, so it reads back as 0.
                        if (key.length <= 0) { length = "Infinity"; }
                        else { length = key.length.ToString(); }

                        writer.Write(key.key);
                        writer.Write("\t");
                        writer.Write(length);
                        writer.Write("\t");
                        writer.Write(key.value);
                        writer.WriteLine();
                    }
                }
            }
            // Opens the written file with the system's default handler.
            Process.Start(path);
        }

        public List<ExportedLanguageKey> GetExportedKeys()
        {
            InitializeLocalizers();

            // The returned list comes from ListPool and passes to the caller. The scratch set and
            // per-entry lists are returned to their pools here.
            var keys = ListPool<ExportedLanguageKey>.Get();
            var exportedKeys = HashSetPool<string>.Get();
            foreach (var entry in GetExportedEntries())
            {
                var localizer = GetLocalizerFor(entry.target);
                if (localizer != null)
                {
                    var localizeKeyList = ListPool<LanguageData.LanguageKey>.Get();
                    localizer.Export(entry.target, entry.key, localizeKeyList);
                    foreach (var localizeKey in localizeKeyList)
                    {
                        // Empty texts are dropped, and when two entries export the same key the
                        // first one wins.
                        if (string.IsNullOrEmpty(localizeKey.value) || exportedKeys.Contains(localizeKey.key)) { continue; }

                        int maxLength = maxLengthTable?.GetLength(localizeKey.key) ?? 0;
                        keys.Add(new ExportedLanguageKey(localizeKey.key, localizeKey.value, entry.keyGroup, maxLength));
                        exportedKeys.Add(localizeKey.key);
                    }
                    ListPool<LanguageData.LanguageKey>.Return(localizeKeyList);
                }
            }
            HashSetPool<string>.Return(exportedKeys);
            return keys;
        }

        static void MergeWithExistingFile(string path, List<ExportedLanguageKey> keysToMerge, List<ExportedLanguageKey> allKeys, List<ExportedLanguageKey> changedKeys, List<ExportedLanguageKey> newKeys)
        {
            var existingKeys = new List<ExportedLanguageKey>();
            if (File.Exists(path)) { ReadExistingFile(path, existingKeys); }

            var keysToMergeDictionary = new Dictionary<string, ExportedLanguageKey>();
            // A later duplicate key in keysToMerge overwrites an earlier one in the dictionary.
            foreach (var key in keysToMerge) { keysToMergeDictionary[key.key] = key;  }

            // Existing lines keep their file order. A matched key takes the new value and is
            // removed from the caller's keysToMerge. It counts as changed only when the trimmed
            // texts differ ignoring case, so "Play " versus "play" is unchanged.
            foreach (var existingKey in existingKeys)
            {
                existingKey.value = LocalizationUtility.CleanUpText(existingKey.value);

                ExportedLanguageKey keyToMerge;
                if (keysToMergeDictionary.TryGetValue(existingKey.key, out keyToMerge))
                {
                    keysToMerge.Remove(keyToMerge);
                    if (!string.Equals(keyToMerge.value.Trim(), existingKey.value.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        changedKeys.Add(keyToMerge);
                    }
                    allKeys.Add(keyToMerge);
                }
                else
                {
                    allKeys.Add(existingKey);
                }
            }

            // Keys left in keysToMerge had no existing line, so they are appended after the
            // existing ones and reported as new.
            foreach (var keyToMerge in keysToMerge)
            {
                newKeys.Add(keyToMerge);
                allKeys.Add(keyToMerge);
            }
        }

        static void ReadExistingFile(string path, List<ExportedLanguageKey> keys)
        {
            var lines = File.ReadAllLines(path);
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line)) { continue; }

                try
                {
                    var key = new ExportedLanguageKey();
                    // A line with fewer than three tab-separated fields throws on indexing, and
                    // the catch below logs it and skips it.
                    string[] data = line.Split('\t');
                    key.key = data[0];
                    int.TryParse(data[1], out key.length);
                    key.value = LocalizationUtility.CleanUpText(data[2]);
                    keys.Add(key);
                }
                catch (Exception exp)
                {
                    Debug.LogErrorFormat("Exception while parsing line: \"{0}\".", line);
                    Debug.LogException(exp);
                }
            }
        }
    }
}
