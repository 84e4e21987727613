/*
 * Builds and runs a new-game settings screen from option assets. Bootstrap loads the option and
 * preset assets, keeps the options tagged for one of the tagGroups, sorts them, and calls
 * InitializeOption on each to create a UI row and wire its getter and setter. Index choices are
 * stored in PlayerPrefs for remembered options and in _cachedIndices otherwise. Free-form values
 * are stored in _cachedOptionValues, and SetOptionValue also JSON-encodes them into PlayerPrefs
 * when remembered. Each frame Update either applies a newly chosen preset or recomputes the score
 * modifier and checks whether the edits still match the preset. Only options tagged with the
 * current tag group are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// Subclasses supply GetDescription. Bootstrap must run before any other member, since _idToUi
    /// is only created there.
    /// </summary>
    public abstract class ConfigurableOptionsUI : OptionsUI, IOptionUIValueRepository
    {
        /// <summary>
        /// One category page: name is the label shown for it, and tag selects the options listed on
        /// it.
        /// </summary>
        [Serializable]
        [LocalizedType]
        public class TagGroup
        {
            public string name;
            public NewGameOptionTag tag;
        }

        public int currentPreset => _currentPreset;

        /// <summary>
        /// False on the last group, and also false when tagGroups is empty.
        /// </summary>
        public bool hasNextCategory => currentTagGroupIndex < tagGroups.Length - 1;

        public string nextCategoryName
        {
            get
            {
                if (!hasNextCategory)
                {
                    return "";
                }

                return tagGroups[currentTagGroupIndex + 1].name;
            }
        }

        public bool hasPreviousCategory => currentTagGroupIndex > 0;

        /// <summary>
        /// Throws if tagGroups is empty, as does IsVisible, which reads it.
        /// </summary>
        public NewGameOptionTag currentTag => tagGroups[currentTagGroupIndex].tag;

        [UsedImplicitly]
        public string currentCategoryName => tagGroups[currentTagGroupIndex].name;

        [UsedImplicitly]
        public string scoreModifierFormatted => $"{_scoreModifier * 100f:0.#}%";

        public UnityEngine.UI.ToggleGroup activeActionsToggleGroup;

        public Transform expandablesParent;

        /// <summary>
        /// Floor for ComputeScoreModifier, so stacked negative modifiers can't push the score below
        /// this.
        /// </summary>
        public float minScore = .05f;

        [GameDataObjectProperty(typeof(GameMode))]
        public GameMode gameMode;

        public TagGroup[] tagGroups;

        /// <summary>
        /// Option id to its asset and UI row, rebuilt by each Bootstrap.
        /// </summary>
        protected Dictionary<string, KeyValuePair<NewGameOption, OptionUI>> _idToUi;

        protected List<NewGameOption> optionList = new List<NewGameOption>();
        /// <summary>
        /// Index into tagGroups of the page on show, moved only by NextCategory and
        /// PreviousCategory.
        /// </summary>
        private int currentTagGroupIndex;
        private float _scoreModifier;

        /// <summary>
        /// Selected indices of options that are not remembered; remembered ones go to PlayerPrefs
        /// instead.
        /// </summary>
        private Dictionary<string, int> _cachedIndices = new Dictionary<string, int>();
        /// <summary>
        /// Values of generic options, filled lazily on first read and on every SetOptionValue.
        /// </summary>
        private Dictionary<string, object> _cachedOptionValues = new Dictionary<string, object>();

        /// <summary>
        /// Spawned view model per expandable option, destroyed and cleared on the next Bootstrap.
        /// </summary>
        private Dictionary<IScenarioOptionExpandable, INewGameOptionExpandableViewModel> _expandables =
            new Dictionary<IScenarioOptionExpandable, INewGameOptionExpandableViewModel>();

        /// <summary>
        /// For each preset, in sorted order, the value index it assigns each indexable option. The
        /// preset dropdown's selection is used directly as an index into this list, so both must
        /// order presets alike; DynamicDifficultyOptionPreset sorts Preset assets with the same
        /// comparison.
        /// </summary>
        private List<KeyValuePair<Preset, Dictionary<INewGameOptionIndexable, int>>> _presetValues =
            new List<KeyValuePair<Preset, Dictionary<INewGameOptionIndexable, int>>>();

        /// <summary>
        /// -1 until the first Update, which then sees a change and applies whatever preset the
        /// dropdown shows.
        /// </summary>
        private int _currentPreset = -1;

        /// <summary>
        /// Stored index of the option with id "preset", kept under the same remember/cache rules as
        /// any indexable option.
        /// </summary>
        private int preset
        {
            get => ReadOptionIndex("preset");
            set => WriteOptionIndex("preset", value);
        }

        /// <summary>
        /// Requires an option with id "preset" to be registered, since the indexer throws
        /// otherwise.
        /// </summary>
        public virtual void Update()
        {
            if (_idToUi["preset"].Value is EnumOptionUI presetOption && presetOption)
            {
                preset = presetOption.selectionControl.value;
                // A changed selection applies the preset and returns, so score and validation wait
                // until the next frame, after the new values are in place.
                if (_currentPreset != preset)
                {
                    _currentPreset = preset;
                    ApplyPreset();
                    return;
                }
            }

            _scoreModifier = ComputeScoreModifier();
            // Runs every frame, so any edit that departs from the current preset is caught here.
            ValidatePreset();
        }

        /// <summary>
        /// index is only used for indexable options. Generic options ignore it and read from the
        /// value cache, loading it on first use.
        /// </summary>
        public virtual T GetOptionValue<T>(string optionId, int index, T def = default(T))
        {
            KeyValuePair<NewGameOption, OptionUI> optionUi;
            if (!_idToUi.TryGetValue(optionId, out optionUi))
            {
                Debug.LogError($"Could not find option with id: {optionId}");
                return def;
            }

            NewGameOption gameOption = _idToUi[optionId].Key;

            //cast for a difficulty option.
            if (typeof(T).IsEnum && gameOption is INewGameOptionIndexable<int> indexableIntOption)
            {
                // Boxing the int and unboxing it as T succeeds when the enum's underlying type is
                // int. Other enums throw InvalidCastException, which the one-argument overload
                // catches and logs.
                return (T) (object) indexableIntOption.GetValue(index);
            }

            // For the array- and list-backed options in these files, an out-of-range index throws
            // here rather than returning def.
            if (gameOption is INewGameOptionIndexable indexableOption)
            {
                return (T) indexableOption.GetObjectValue(index);
            }

            object value;
            if (!_cachedOptionValues.TryGetValue(optionId, out value))
            {
                //Cast to specific options, as like assets, you can't cast 
                if (gameOption is INewGameOptionGeneric<T> genericOption)
                {
                    T defaultValue = genericOption.GetDefaultValue();
                    if (gameOption.remember) //If we need to pull from PlayerPrefs.
                    {
                        string prefValue = PlayerPrefs.GetString(GetOptionPrefKey(optionId), null);
                        if (prefValue != null)
                        {
                            try
                            {
                                // Deserializes into the default value's runtime type. A bad stored
                                // string is logged, and the default is used instead.
                                value = JsonUtility.FromJson(prefValue, defaultValue.GetType());
                            }
                            catch (Exception e)
                            {
                                value = null;
                                Debug.LogException(e);
                            }
                        }
                    }

                    //If we failed to load.
                    if (value == null)
                    {
                        value = defaultValue;
                    }

                    // Cached, so later reads skip PlayerPrefs and return the same object.
                    _cachedOptionValues[optionId] = value;
                }
                else
                {
                    // value stays null here, so the null check below also logs and def is
                    // returned.
                    Debug.LogError($"No option with provided value of type: {typeof(T)} for id: {optionId}");
                }
            }

            if (value == null)
            {
                Debug.LogError($"Value for '{optionId}' is null");
                return def;
            }

            if (!(value is T))
            {
                Debug.LogError($"Value is not of type {typeof(T)} but is of type {value.GetType()}");
                return def;
            }

            return (T) value;
        }

        public IEnumerable<NewGameOption> GetOptions()
        {
            return optionList;
        }

        /// <summary>
        /// Starts at 1 and adds the selected entry of scoreModifiers for each non-hidden difficulty
        /// option, in every category and not only the one on show, then floors the result at
        /// minScore. Example: selections worth +0.3 and -0.5 give 0.8, while -0.6 and -0.5 give
        /// -0.1, which is raised to 0.05.
        /// </summary>
        public float ComputeScoreModifier()
        {
            float score = 1f;
            foreach (var difficultyOption in optionList.OfType<DifficultyOption>())
            {
                //Check if it's visible first.
                if (difficultyOption.hidden || difficultyOption.scoreModifiers.Length == 0)
                {
                    continue;
                }

                if (_idToUi[difficultyOption.id].Value is EnumOptionUI difficultyUi && difficultyUi)
                {
                    int index = difficultyUi.selectionControl.value;
                    try
                    {
                        score += difficultyOption.scoreModifiers[index];
                    }
                    catch
                    {
                        // If the index is out of range, we are probably using a dynamically generated list.
                    }
                }
            }

            return Mathf.Max(minScore, score);
        }

        public void UpdateVisibility()
        {
            foreach (var pair in _idToUi)
            {
                bool visible = IsVisible(pair.Value.Key);

                if (pair.Value.Key is IScenarioOptionExpandable expandable &&
                    pair.Value.Value is ActionOptionUI action && action.toggle.isOn && !visible)
                {
                    action.toggle.isOn = false;
                }

                pair.Value.Value.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Returns -1 for an unknown id or when nothing is stored. A remembered option is read from
        /// PlayerPrefs and falls back to _cachedIndices only when no pref exists; WriteOptionIndex
        /// never fills that cache for remembered options, so such a fallback returns -1.
        /// </summary>
        public int ReadOptionIndex(string optionId)
        {
            KeyValuePair<NewGameOption, OptionUI> optionUi;
            if (!_idToUi.TryGetValue(optionId, out optionUi))
            {
                Debug.LogError($"Could not find option with ID: {optionId}");
                return -1;
            }

            int index;

            //If it should be remembered, check for it first.
            if (optionUi.Key.remember && TryRememberIndex(optionId, out index))
            {
                return index;
            }

            if (!_cachedIndices.TryGetValue(optionId, out index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Returns true whenever the id exists, even when the read failed and val holds the
        /// default.
        /// </summary>
        public bool TryGetOptionValue<T>(string name, out T val)
        {
            if (!HasOption(name))
            {
                val = default;
                return false;
            }

            val = GetOptionValue<T>(name);
            return true;
        }

        /// <summary>
        /// Resolves a value the way GetOptionValue does but never writes the cache. Indexable
        /// options fall back to initialValueIndex when no index is stored. Returns an empty string
        /// for an unknown id and null when no value was found.
        /// </summary>
        public string GetOptionDebugValue(string optionId)
        {
            KeyValuePair<NewGameOption, OptionUI> optionUi;
            if (!_idToUi.TryGetValue(optionId, out optionUi))
            {
                return "";
            }

            NewGameOption gameOption = optionUi.Key;

            object value;
            if (!_cachedOptionValues.TryGetValue(optionId, out value))
            {
                //Cast to specific options, as like assets, you can't cast 
                if (gameOption is INewGameOptionGeneric genericOption)
                {
                    object defaultValue = genericOption.GetDefaultValueObject();
                    if (gameOption.remember) //If we need to pull from PlayerPrefs.
                    {
                        string prefValue = PlayerPrefs.GetString(GetOptionPrefKey(optionId), null);
                        if (prefValue != null)
                        {
                            try
                            {
                                value = JsonUtility.FromJson(prefValue, defaultValue.GetType());
                            }
                            catch (Exception e)
                            {
                                value = null;
                                Debug.LogException(e);
                            }
                        }
                    }

                    //If we failed to load.
                    if (value == null)
                    {
                        value = defaultValue;
                    }
                }
                else if (gameOption is INewGameOptionIndexable indexable)
                {
                    int index = ReadOptionIndex(optionId);
                    value = indexable.GetObjectValue(index >= 0 ? index : indexable.initialValueIndex);
                }
            }

            return value?.ToString();
        }

        public void NextCategory()
        {
            if (hasNextCategory)
            {
                currentTagGroupIndex++;
                UpdateVisibility();
            }
        }

        public void PreviousCategory()
        {
            if (hasPreviousCategory)
            {
                currentTagGroupIndex--;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id. Rows that aren't enum dropdowns report 0.
        /// </summary>
        public int GetOptionSelection(string optionId)
        {
            var optionUi = _idToUi[optionId].Value;
            if (optionUi is EnumOptionUI)
            {
                return ((EnumOptionUI) optionUi).selectionControl.value;
            }

            return 0;
        }

        /// <summary>
        /// Lazily evaluated, so each enumeration reads the dropdowns' current values. Only options
        /// marked saved are included.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> GetOptionSelections()
        {
            return _idToUi
                .Where(o => o.Value.Key.saved && o.Value.Value is EnumOptionUI)
                .Select(o => new KeyValuePair<string, int>(o.Key, ((EnumOptionUI) o.Value.Value).GetValue()));
        }

        /// <summary>
        /// An option is kept when at least one of its tags belongs to some tag group, so Bootstrap
        /// drops untagged options.
        /// </summary>
        protected virtual bool IsValidOption(NewGameOption option)
        {
            return option.tags.Any(t => tagGroups.Any(g => g.tag == t));
        }

        protected virtual bool IsVisible(NewGameOption option)
        {
            return !option.hidden && option.tags.Contains(currentTag);
        }

        /// <summary>
        /// Dynamic options are initialized first so that their value names exist before
        /// SetEnumValues reads them.
        /// </summary>
        protected virtual void InitializeOption(NewGameOption option)
        {
            (option as IDynamicNewGameOption)?.Initialize();

            OptionDescriptionModel description = GetDescription(option);

            OptionUI ui = CreateOption(option);
            RegisterDescription(ui, description);

            options.Add(ui);
            // Must precede the ReadOptionIndex and WriteOptionIndex calls below, which look the id
            // up here and log an error if it is absent.
            _idToUi[option.id] = new KeyValuePair<NewGameOption, OptionUI>(option, ui);

            if (option is NewGameOptionIndexable)
            {
                var o = option as NewGameOptionIndexable;

                //See if theres an initial value we need to load
                if (ReadOptionIndex(option.id) < 0)
                {
                    WriteOptionIndex(option.id, GetInitialIndex(o));
                }

                var uiEnum = ui as EnumOptionUI;
                if (uiEnum)
                {
                    // The dropdown reads and writes through the index store, so its selection and
                    // ReadOptionIndex hold the same value.
                    ui.Initialize(() => ReadOptionIndex(option.id), value => WriteOptionIndex(option.id, (int) value),
                        option.displayName);
                    uiEnum.SetEnumValues(o.GetValueNames().ToArray());
                }
            }
            else if (option is IScenarioOptionExpandable)
            {
                var optionEx = option as IScenarioOptionExpandable;
                var prefab = optionEx.GetExpandableViewModelPrefab();
                // Each expandable gets its own panel under expandablesParent, starting hidden. The
                // row's boolean value is that panel's active state, and opening the panel also
                // adds its description as a default.
                var prefabInstance = Instantiate(prefab.gameObject, expandablesParent);
                var expandableViewModelInstance = prefabInstance.GetComponent<INewGameOptionExpandableViewModel>();
                expandableViewModelInstance.Initialize(option.id, this);
                expandableViewModelInstance.gameObject.SetActive(false);

                _expandables.Add(optionEx, expandableViewModelInstance);

                ui.Initialize(() => expandableViewModelInstance.gameObject.activeSelf, v =>
                {
                    expandableViewModelInstance.gameObject.SetActive((bool) v);
                    if ((bool) v)
                    {
                        descriptionController.AddDescriptionDefault(description);
                    }
                    else
                    {
                        descriptionController.RemoveDescriptionDefault(description);
                    }
                }, option.displayName);

                var actionUi = ui as ActionOptionUI;
                if (actionUi)
                {
                    actionUi.SetButtonText(optionEx.buttonText);
                    // Sharing one ToggleGroup keeps at most one expandable action on at a time.
                    actionUi.SetToggleGroup(activeActionsToggleGroup);
                }
            }
            else if (option is INewGameOptionGeneric)
            {
                var genericOption = option as INewGameOptionGeneric;
                // The first read seeds the cache from GetInitialValue. Later reads and writes go
                // straight to _cachedOptionValues and, unlike SetOptionValue, never touch
                // PlayerPrefs.
                ui.Initialize(() =>
                {
                    object val;
                    if (!_cachedOptionValues.TryGetValue(option.id, out val))
                    {
                        val = GetInitialValue(genericOption);
                        _cachedOptionValues[option.id] = val;
                    }

                    return val;
                }, value => _cachedOptionValues[option.id] = value, option.displayName);
            }
            else
            {
                Debug.LogError($"Unknown option type {option.GetType()}");
            }

            // Rows outside the current group start hidden.
            ui.gameObject.SetActive(IsVisible(option));
        }

        /// <summary>
        /// Checks go from specific to general. DifficultyOption derives from
        /// NewGameOptionIndexable, so it must be tested before the plain Enum branch to get the
        /// score modifier display.
        /// </summary>
        protected virtual OptionUI CreateOption(NewGameOption option)
        {
            //Create the UI based on the type of NewGameOption
            if (option is NewGameOptionPercentage)
            {
                var o = Create(OptionsUI.OptionType.DynamicPercentage);
                if (o is DynamicPercentageOptionUI optionUi)
                {
                    optionUi.SetSliderProps(.01f, 2, .05f, false);
                }


                return o;
            }

            if (option is ScenarioOptionSeed optionSeed)
            {
                var o = Create(OptionsUI.OptionType.Seed);
                if (o is StringOptionUI optionUi)
                {
                    optionUi.field.characterLimit = optionSeed.maxSeedLength;
                }

                return o;
            }

            if (option is NewGameOptionStringArea optionStringArea)
            {
                var o = Create(OptionsUI.OptionType.StringArea);
                if (o is StringOptionUI optionUi)
                {
                    optionUi.field.characterLimit = optionStringArea.maxLength;
                }

                return o;
            }

            if (option is DifficultyOption difficultyOption)
            {
                var o = Create(OptionsUI.OptionType.DifficultyEnum);
                if (o is DifficultyEnumOptionUI optionUi)
                {
                    optionUi.SetScoreModifiers(difficultyOption.scoreModifiers);
                }

                return o;
            }

            if (option is NewGameOptionString)
            {
                return Create(OptionsUI.OptionType.String);
            }

            if (option is NewGameOptionIndexable)
            {
                return Create(OptionsUI.OptionType.Enum);
            }

            if (option is IScenarioOptionExpandable)
            {
                return Create(OptionsUI.OptionType.Action);
            }

            Debug.LogError("Unknown option type.");
            return null;
        }

        protected abstract OptionDescriptionModel GetDescription(NewGameOption option);

        /// <summary>
        /// Overridable defaults, used when no stored index or cached value exists.
        /// </summary>
        protected virtual int GetInitialIndex(INewGameOptionIndexable option)
        {
            return option.initialValueIndex;
        }

        protected virtual object GetInitialValue(INewGameOptionGeneric gameOption)
        {
            return gameOption.GetDefaultValueObject();
        }

        /// <summary>
        /// Remembered options go only to PlayerPrefs and are dropped when GetOptionPrefKey returns
        /// null or empty. Other options go only to _cachedIndices.
        /// </summary>
        protected void WriteOptionIndex(string optionId, int index)
        {
            KeyValuePair<NewGameOption, OptionUI> optionUi;
            if (!_idToUi.TryGetValue(optionId, out optionUi))
            {
                Debug.LogError($"Could not find option with ID: {optionId}");
                return;
            }

            //If it should be remembered, write to PlayerPrefs
            if (optionUi.Key.remember)
            {
                string key = GetOptionPrefKey(optionId);
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                PlayerPrefs.SetInt(key, index);
            }
            else
            {
                //Else, just store it in the cache.
                _cachedIndices[optionId] = index;
            }
        }

        /// <summary>
        /// Groups PresetValue assets by preset, in the order Preset.CompareTo gives (highest
        /// uiOrder first). If two PresetValue assets set the same option for one preset, the later
        /// one in the asset list wins. A preset with no values gets an empty dictionary, and
        /// ApplyPreset then does nothing for it.
        /// </summary>
        private void ImportPresetValues()
        {
            _presetValues.Clear();

            List<PresetValue> presetValueList = GameData.instance.GetAssets<PresetValue>(null);
            List<Preset> presetList = GameData.instance.GetAssets<Preset>(null);
            presetList.Sort();

            foreach (var preset in presetList)
            {
                var presetOptions = new Dictionary<INewGameOptionIndexable, int>();
                foreach (PresetValue presetValue in presetValueList)
                {
                    if (presetValue.preset == preset)
                    {
                        presetOptions[presetValue.option] = presetValue.valueIndex;
                    }
                }

                _presetValues.Add(new KeyValuePair<Preset, Dictionary<INewGameOptionIndexable, int>>(preset, presetOptions));
            }

            ListPool<PresetValue>.Return(presetValueList);
            ListPool<Preset>.Return(presetList);
        }

        /// <summary>
        /// An out-of-range presetIndex, including the default -1, means the current preset.
        /// </summary>
        private void ApplyPreset(int presetIndex = -1)
        {
            if (presetIndex < 0 || presetIndex >= _presetValues.Count)
            {
                presetIndex = _currentPreset;
            }

            var presetValues = _presetValues[presetIndex];
            if (presetValues.Value.Count <= 0)
            {
                return;
            }

            // Pulls pending UI edits into the stores, overwrites the preset's options, then pushes
            // everything back to the rows. Only options visible in the current group are set, and
            // entries with a negative index are skipped, leaving those options as they are.
            SyncUIToLogic();
            foreach (var vIndexable in optionList.Where(IsVisible).OfType<INewGameOptionIndexable>())
            {
                if (presetIndex >= _presetValues.Count || !presetValues.Value.TryGetValue(vIndexable, out int index))
                {
                    continue;
                }

                if (index < 0)
                {
                    continue;
                }

                WriteOptionIndex(vIndexable.id, index);
            }

            SyncLogicToUI();
        }

        /// <summary>
        /// If any visible dropdown differs from the current preset's index, the preset switches to
        /// the last entry of _presetValues and the preset dropdown shows it. The next Update sees
        /// that change and applies the last preset; if that preset has no values, ApplyPreset
        /// returns early and the edits stay.
        /// </summary>
        private void ValidatePreset()
        {
            if (_currentPreset < 0 || _currentPreset >= _presetValues.Count)
            {
                return;
            }

            foreach (var vIndexable in optionList.Where(IsVisible).OfType<INewGameOptionIndexable>())
            {
                var presetValues = _presetValues[_currentPreset];
                if (presetValues.Value.TryGetValue(vIndexable, out int index) &&
                    _idToUi.TryGetValue(vIndexable.id, out var optionUi) && optionUi.Value is EnumOptionUI optionEnum &&
                    optionEnum.selectionControl.value != index)
                {
                    preset = _presetValues.Count - 1;
                    preset = _presetValues.Count - 1;
                    ((EnumOptionUI) _idToUi["preset"].Value).selectionControl.value = preset;
                    break;
                }
            }
        }

        /// <summary>
        /// On success, index is whatever int was stored; with no pref it is -1.
        /// </summary>
        private bool TryRememberIndex(string optionId, out int index)
        {
            string prefKey = GetOptionPrefKey(optionId);
            if (string.IsNullOrEmpty(prefKey) || !PlayerPrefs.HasKey(prefKey))
            {
                index = -1;
                return false;
            }

            index = PlayerPrefs.GetInt(prefKey);
            return true;
        }

        /// <summary>
        /// Must run before Update or any lookup, since it creates _idToUi. Presets are imported
        /// first and old expandable panels destroyed. Options are then reloaded, filtered by tag
        /// group and ordered by uiOrdering, so rows are created in display order.
        /// </summary>
        public override void Bootstrap()
        {
            ImportPresetValues();

            Utils.ForEach(_expandables, e => Destroy(e.Value.gameObject));
            _expandables.Clear();

            optionList.Clear();
            GameData.instance.GetAssets(optionList);
            optionList.RemoveAll(o => !IsValidOption(o));
            optionList.Sort((lhs, rhs) => lhs.uiOrdering.CompareTo(rhs.uiOrdering));

            _idToUi = new Dictionary<string, KeyValuePair<NewGameOption, OptionUI>>();

            foreach (var option in optionList)
            {
                InitializeOption(option);
            }
        }

        public bool HasOption(string name)
        {
            return _idToUi.ContainsKey(name);
        }

        /// <summary>
        /// Reads the stored index and delegates. Any exception, such as a bad index or cast, is
        /// logged and default(T) is returned.
        /// </summary>
        public T GetOptionValue<T>(string optionId)
        {
            try
            {
                return GetOptionValue<T>(optionId, ReadOptionIndex(optionId));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return default;
        }

        /// <summary>
        /// Only an option indexable over this same T is refused. Remembered values are also
        /// JSON-encoded into PlayerPrefs, and the cache is updated either way, even if encoding
        /// threw.
        /// </summary>
        public void SetOptionValue<T>(string name, T value)
        {
            KeyValuePair<NewGameOption, OptionUI> optionUi;
            if (_idToUi.TryGetValue(name, out optionUi))
            {
                if (optionUi.Key is INewGameOptionIndexable<T>)
                {
                    Debug.LogError($"Option '{name}' is an enum");
                    return;
                }

                if (optionUi.Key.remember)
                {
                    string key = GetOptionPrefKey(name);
                    try
                    {
                        PlayerPrefs.SetString(key, JsonUtility.ToJson(value));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                _cachedOptionValues[name] = value;
                return;
            }

            Debug.LogError($"Option with the given '{typeof(T)}' value type with id '{name}' could not be found.");
        }
    }
}
