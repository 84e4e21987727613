/*
 * Builds the settings page for one category of game options and links each on-screen control to a
 * static setting in GameOptions. Bootstrap branches on the category field and creates each
 * control. It gives the control a getter that reads the setting and a setter that writes it,
 * registers a description model for it, and adds it to the inherited options list. Enum controls
 * turn a selected index into a stored value through a cast or through one of the static lookup
 * arrays below. SyncUIToLogic writes the controls into GameOptions, applies them and reads them
 * back. SetDefault deletes the category's PlayerPrefs keys, then reloads and applies the settings.
 */
using UnityEngine;
using System;
using System.Linq;

namespace ProjectAutomata {

/// <summary>
/// One instance serves one category page, so the same component can back every tab of the options
/// screen.
/// </summary>
public class GameOptionsUI : OptionsUI {
	/// <summary>
	/// Chooses which branch Bootstrap builds and which set of PlayerPrefs keys SetDefault deletes.
	/// </summary>
	public OptionCategory category = default;
	/// <summary>
	/// Supplies the name, description and value labels for every control. Each label array must
	/// have the same length and order as the values its setter maps indices onto.
	/// </summary>
	public GameOptionsUIConfig config = default;
	/// <summary>
	/// Used only by the reset-help action to ask for confirmation.
	/// </summary>
	public EasyDialog easyDialog = default;
	/// <summary>
	/// Supplies the text of the reset-help dialog and its button captions.
	/// </summary>
	public GeneralLocalizations generalLocalizations = default;

    /// <summary>
    /// Index 0 is infinity, then 360, 720, 900, 1800 and 3600. The getter finds the stored interval
    /// by exact float equality, so a stored value outside this list yields index -1.
    /// </summary>
    private static readonly float[] autosaveIntervalValues = { float.PositiveInfinity, 6 * 60f, 12 * 60f, 15 * 60f, 30 * 60f, 60 * 60f };
    /// <summary>
    /// Ten finite slot counts followed by int.MaxValue at index 10. Selecting the last entry stores
    /// int.MaxValue.
    /// </summary>
    private static readonly int[] autosaveSlotsValues = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, int.MaxValue };

    /// <summary>
    /// Six steps of .15 from .15 to .9. Bootstrap reaches this array by its class-qualified name,
    /// because a local variable in the Graphics branch has the same name.
    /// </summary>
    private static readonly float[] shadowDistanceValues = { .15f, .3f, .45f, .6f, .75f, .9f };

    /// <summary>
    /// Filled by the Graphics branch of Bootstrap and read later by the resolution control's getter
    /// and setter. Its index order matches the order of the labels built from it.
    /// </summary>
    private Vector2Int[] resolutions;

    /// <summary>
    /// Linear search comparing both components. Returns the first matching index, or -1 when the
    /// pair is absent, for example when the stored resolution is not one the screen reports.
    /// </summary>
    private static int Vector2IntIndexOf(Vector2Int[] array, int x, int y) {
        for (int i = 0; i < array.Length; i++) {
            if (array[i].x == x && array[i].y == y) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Selects which page Bootstrap builds and which PlayerPrefs keys SetDefault clears.
    /// </summary>
    public enum OptionCategory {
		Gameplay,
		Controls,
		Audio,
		Graphics,
		Interface
	}

    /// <summary>
    /// Initializes the control, registers its description and appends it to options in one call.
    /// The list order is therefore the call order. It returns the control so the caller can chain
    /// SetSliderProps, SetEnumValues or SetButtonText.
    /// </summary>
    private T InitializeOption<T>(T option, string name, OptionUI.Getter getter, OptionUI.Setter setter, OptionDescriptionModel description) where T : OptionUI {
        option.Initialize(getter, setter, name);
        RegisterDescription(option, description);
        options.Add(option);
        return option;
    }

    /// <summary>
    /// Builds a GameOptionDescriptionModel from plain text and passes it on. The performance and
    /// scale warning flags default to false, and none of the calls in this file pass them.
    /// </summary>
    private T InitializeOption<T>(T option, string name, OptionUI.Getter getter, OptionUI.Setter setter, string description, bool performanceWarning = false, bool scaleWarning = false) where T : OptionUI {
        var model = new GameOptionDescriptionModel(name, description, performanceWarning, scaleWarning);
        return InitializeOption(option, name, getter, setter, model);
    }

    /// <summary>
    /// Each case creates its controls in one of two ways. Some go through InitializeOption, which
    /// adds them to options immediately. Others are initialized by hand and added in a block at the
    /// end. The final order of the page is the order of those Add calls, not the order in which the
    /// controls were created.
    /// </summary>
    public override void Bootstrap() {
        // The shared on/off label array used by most toggles below. Their getters return 0 or 1 to
        // index into it.
        var onOffValues = config.onOffOption.values;
        switch (category) {
        case OptionCategory.Interface: {
            // A slider from 0.5 to 4 in steps of .05. The setter casts the boxed value back to
            // float.
            InitializeOption(Create<PercentageOptionUI>(OptionType.Percentage), config.uiScaleOption.name, () => GameOptions.uiScale, value => GameOptions.uiScale = (float)value, config.uiScaleOption.description).SetSliderProps(.5f, 4f, .05f);
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.incomePopupsOption.name, () => GameOptions.showIncomePopups, value => GameOptions.showIncomePopups = (OnOffSetting)value, config.incomePopupsOption.description).SetEnumValues(onOffValues);
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.expensePopupsOption.name, () => GameOptions.showExpensePopups, value => GameOptions.showExpensePopups = (OnOffSetting)value, config.expensePopupsOption.description).SetEnumValues(onOffValues);
            // The setting is a bool. The getter casts 1 or 0 to OnOffSetting, and the setter
            // treats only ON as true. The next two toggles follow the same pattern.
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.demolishConfirmation.name, () => (OnOffSetting)(GameOptions.demolishConfirmation ? 1 : 0), value => GameOptions.demolishConfirmation = (OnOffSetting)value == OnOffSetting.ON, config.demolishConfirmation.description).SetEnumValues(onOffValues);
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.storageFullAlertsOption.name, () => (OnOffSetting)(GameOptions.storageFullAlerts ? 1 : 0), value => GameOptions.storageFullAlerts = (OnOffSetting)value == OnOffSetting.ON, config.storageFullAlertsOption.description).SetEnumValues(onOffValues);
			InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.missingInputAlertsOption.name, () => (OnOffSetting)(GameOptions.missingInputAlerts ? 1 : 0), value => GameOptions.missingInputAlerts = (OnOffSetting)value == OnOffSetting.ON, config.missingInputAlertsOption.description).SetEnumValues(onOffValues);
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.currencyFormat.name, () => GameOptions.currencyFormat, value => GameOptions.currencyFormat = (CurrencyFormat)value, config.currencyFormat.description).SetEnumValues(onOffValues);
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.helpTypeOption.name, () => GameOptions.helpType, value => GameOptions.helpType = (HelpType)value, config.helpTypeOption.description).SetEnumValues(config.helpTypeOption.values);
            // Held in a local variable so the setter lambda can reach this control's own toggle.
            var resetHelpOp = Create<ActionOptionUI>(OptionType.Action);
			InitializeOption(
				resetHelpOp, 
				config.resetHelp.name, 
				() => false,
				v => {
					// The action's value arrives as a bool, and only true does anything. The
					// getter always reports false, so the control never stays in a pressed state.
					if ((bool)v) {
						// The confirm callback resets help only when a HelpManager instance
						// exists. The cancel callback is null, so cancelling does nothing.
						this.easyDialog.Open(string.Empty, generalLocalizations.ui.resetHelpTooltip, generalLocalizations.ui.reset, generalLocalizations.ui.cancel, () => {
							if (ManagerBehaviour<HelpManager>.instance != null) ManagerBehaviour<HelpManager>.instance.ResetAll();
						}, null);
						// Runs right after the dialog opens, without waiting for the answer, so
						// the button can be pressed again.
						resetHelpOp.toggle.isOn = false;
					}
				},
				config.resetHelp.description
			).SetButtonText(generalLocalizations.ui.reset);

            // The language choice is offered only outside a running game. Inside a game this
            // option is never created.
            if (!CachedManagerBehaviour<MainMenu>.instance.isIngame) {
                // Taken once as an array, so the labels, the getter index and the setter index all
                // refer to the same order.
                var languages = I18n.GetLanguages().ToArray();
                // The getter returns -1 when the current language is not in the list. The setter
                // indexes the array directly, so the selected index must stay within its bounds.
                InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.languageOption.name, () => Array.IndexOf(languages, GameOptions.language), value => GameOptions.language = languages[(int)value], config.languageOption.description).SetEnumValues(languages.Select(l => l.displayName).ToArray());
            }

            break;
        }

        // These controls are initialized directly and added in one block at the end, so the page
        // shows them in that block's order.
        case OptionCategory.Gameplay: {
            var sAutosaveInterval = Create<EnumOptionUI>(OptionType.Enum);
            // For example, selecting index 2 stores 12 * 60 = 720. When the stored value is 720,
            // Array.IndexOf returns 2.
            sAutosaveInterval.Initialize(() => Array.IndexOf(autosaveIntervalValues, GameOptions.autosaveInterval), val => GameOptions.autosaveInterval = autosaveIntervalValues[(int)val], config.autosaveIntervalOption.name);
            sAutosaveInterval.SetEnumValues(config.autosaveIntervalOption.values);
            RegisterDescription(sAutosaveInterval, new GameOptionDescriptionModel(config.autosaveIntervalOption.name, config.autosaveIntervalOption.description));

            var sAutosaveSlots = Create<EnumOptionUI>(OptionType.Enum);
            sAutosaveSlots.Initialize(() => Array.IndexOf(autosaveSlotsValues, GameOptions.autosaveSlots), val => GameOptions.autosaveSlots = autosaveSlotsValues[(int)val], config.autosaveSlotsOption.name);
            sAutosaveSlots.SetEnumValues(config.autosaveSlotsOption.values);
            RegisterDescription(sAutosaveSlots, new GameOptionDescriptionModel(config.autosaveSlotsOption.name, config.autosaveSlotsOption.description));

            var sAutoWh = Create<EnumOptionUI>(OptionType.Enum);
            // A bool toggle: the getter returns 1 for true, and the setter treats only index 1 as
            // true.
            sAutoWh.Initialize(() => GameOptions.autoWhEnabled ? 1 : 0, val => GameOptions.autoWhEnabled = (int)val == 1, config.autoWhOption.name);
            sAutoWh.SetEnumValues(onOffValues);
            RegisterDescription(sAutoWh, new GameOptionDescriptionModel(config.autoWhOption.name, config.autoWhOption.description));

            var sLogistic = Create<EnumOptionUI>(OptionType.Enum);
            // Unlike its siblings, this setter turns the setting on for any nonzero index. Its
            // labels come straight from config and are the same array as onOffValues.
            sLogistic.Initialize(() => GameOptions.logisticRequestsEnabled ? 1 : 0, val => GameOptions.logisticRequestsEnabled = (int)val != 0, config.logisticRequestsEnabled.name);
            sLogistic.SetEnumValues(config.onOffOption.values);
            RegisterDescription(sLogistic, new GameOptionDescriptionModel(config.logisticRequestsEnabled.name, config.logisticRequestsEnabled.description));

            var sTransportPriority = Create<EnumOptionUI>(OptionType.Enum);
            // The enum value is the selected index. The labels must follow the enum's declaration
            // order.
            sTransportPriority.Initialize(() => GameOptions.transportPriority, val => GameOptions.transportPriority = (TransportPriority)val, config.transportPriorityOption.name);
            sTransportPriority.SetEnumValues(config.transportPriorityOption.values);
            RegisterDescription(sTransportPriority, new GameOptionDescriptionModel(config.transportPriorityOption.name, config.transportPriorityOption.description));

            var sIntro = Create<EnumOptionUI>(OptionType.Enum);
            sIntro.Initialize(() => GameOptions.skipIntro ? 1 : 0, val => GameOptions.skipIntro = (int)val == 1, config.skipIntroOption.name);
            sIntro.SetEnumValues(onOffValues);
            RegisterDescription(sIntro, new GameOptionDescriptionModel(config.skipIntroOption.name, config.skipIntroOption.description));

            var sAuctions = Create<EnumOptionUI>(OptionType.Enum);
            sAuctions.Initialize(() => GameOptions.slowGameOnAuctions ? 1 : 0, val => GameOptions.slowGameOnAuctions = (int)val == 1, config.slowGameOnAuctions.name);
            sAuctions.SetEnumValues(onOffValues);
            RegisterDescription(sAuctions, new GameOptionDescriptionModel(config.slowGameOnAuctions.name, config.slowGameOnAuctions.description));

            var sAutoSendToShop = Create<EnumOptionUI>(OptionType.Enum);
            sAutoSendToShop.Initialize(() => GameOptions.autoSendToShop ? 1 : 0, val => GameOptions.autoSendToShop = (int)val == 1, config.autoSendToWarehouse.name);
            sAutoSendToShop.SetEnumValues(onOffValues);
            RegisterDescription(sAutoSendToShop, new GameOptionDescriptionModel(config.autoSendToWarehouse.name, config.autoSendToWarehouse.description));

            var sAutoWait = Create<EnumOptionUI>(OptionType.Enum);
            sAutoWait.Initialize(() => GameOptions.autoWaitTillFull ? 1 : 0, val => GameOptions.autoWaitTillFull = (int)val == 1, config.autoWaitTillFullOption.name);
            sAutoWait.SetEnumValues(onOffValues);
            RegisterDescription(sAutoWait, new GameOptionDescriptionModel(config.autoWaitTillFullOption.name, config.autoWaitTillFullOption.description));

            var sSeasons = Create<EnumOptionUI>(OptionType.Enum);
            sSeasons.Initialize(() => GameOptions.seasons ? 1 : 0, val => GameOptions.seasons = (int)val == 1, config.seasons.name);
            sSeasons.SetEnumValues(onOffValues);
            RegisterDescription(sSeasons, new GameOptionDescriptionModel(config.seasons.name, config.seasons.description));

			// These Add calls set the display order of the Gameplay page.
			options.Add(sAutosaveInterval);
			options.Add(sAutosaveSlots);
			options.Add(sAutoWh);
			options.Add(sLogistic);
			options.Add(sTransportPriority);
			options.Add(sIntro);
			options.Add(sAuctions);
			options.Add(sAutoSendToShop);
			options.Add(sAutoWait);
            options.Add(sSeasons);
			break;
		}

        // The zoom slider goes through InitializeOption, so it is added before every control
        // listed at the end of this case.
        case OptionCategory.Controls: {
            // A slider from 0.1 to 2 in steps of .05.
            InitializeOption(Create<PercentageOptionUI>(OptionType.Percentage), config.zoomSpeedOption.name, () => GameOptions.zoomSpeed, value => GameOptions.zoomSpeed = (float)value, config.zoomSpeedOption.description).SetSliderProps(.1f, 2f, .05f);

            var sInvertedMousePanning = Create<EnumOptionUI>(OptionType.Enum);
            // OnOffSetting is stored as is. The getter converts it to int for the index and the
            // setter casts the index back.
            sInvertedMousePanning.Initialize(() => (int)GameOptions.mousePanningInvert, val => GameOptions.mousePanningInvert = (OnOffSetting)val, config.invertedMousePanningOption.name);
            sInvertedMousePanning.SetEnumValues(onOffValues);
            RegisterDescription(sInvertedMousePanning, new GameOptionDescriptionModel(config.invertedMousePanningOption.name, config.invertedMousePanningOption.description));

            var sEdgeScroll = Create<EnumOptionUI>(OptionType.Enum);
            sEdgeScroll.Initialize(() => (int)GameOptions.allowEdgeScroll, val => GameOptions.allowEdgeScroll = (OnOffSetting)val, config.edgeScrollOption.name);
            sEdgeScroll.SetEnumValues(onOffValues);
            RegisterDescription(sEdgeScroll, new GameOptionDescriptionModel(config.edgeScrollOption.name, config.edgeScrollOption.description));

            var sEdgeScrollingSpeed = Create<PercentageOptionUI>(OptionType.Percentage);
            sEdgeScrollingSpeed.Initialize(() => GameOptions.edgeScrollingSpeed, value => GameOptions.edgeScrollingSpeed = (float)value, config.edgeScrollingSpeedOption.name);
            // Starts at 0, so the edge scrolling speed can be set to zero.
            sEdgeScrollingSpeed.SetSliderProps(0f, 3f, .05f);
            RegisterDescription(sEdgeScrollingSpeed, new GameOptionDescriptionModel(config.edgeScrollingSpeedOption.name, config.edgeScrollingSpeedOption.description));

            var sMouseBuilding = Create<EnumOptionUI>(OptionType.Enum);
            sMouseBuilding.Initialize(() => GameOptions.mouseBuildingRotation ? 1 : 0, val => GameOptions.mouseBuildingRotation = (int)val == 1, config.mouseBuildingRotationOption.name);
            sMouseBuilding.SetEnumValues(onOffValues);
            RegisterDescription(sMouseBuilding, new GameOptionDescriptionModel(config.mouseBuildingRotationOption.name, config.mouseBuildingRotationOption.description));

            var sFlybySensitivity = Create<PercentageOptionUI>(OptionType.Percentage);
            sFlybySensitivity.Initialize(() => GameOptions.flybySensitivity, value => GameOptions.flybySensitivity = (float)value, config.flybySensitivityOption.name);
            // Sensitivity ranges from 0 to 5 in steps of .05.
            sFlybySensitivity.SetSliderProps(0, 5, .05f);
            RegisterDescription(sFlybySensitivity, new GameOptionDescriptionModel(config.flybySensitivityOption.name, config.flybySensitivityOption.description));

            var sFlybySpeed = Create<PercentageOptionUI>(OptionType.Percentage);
            sFlybySpeed.Initialize(() => GameOptions.flybyMovementSpeed, value => GameOptions.flybyMovementSpeed = (float)value, config.flybyMovementSpeedOption.name);
            // The lower bound is .05, so the fly-by speed cannot reach zero.
            sFlybySpeed.SetSliderProps(.05f, 3f, .05f);
            RegisterDescription(sFlybySpeed, new GameOptionDescriptionModel(config.flybyMovementSpeedOption.name, config.flybyMovementSpeedOption.description));

			// Sets the order of the Controls page after the zoom slider.
			options.Add(sInvertedMousePanning);
			options.Add(sEdgeScroll);
			options.Add(sEdgeScrollingSpeed);
			options.Add(sMouseBuilding);
			options.Add(sFlybySensitivity);
			options.Add(sFlybySpeed);
			break;
		}

        // Every volume control is a dynamic percentage slider from 0 to 1 in steps of .05, which
        // gives 21 positions.
        case OptionCategory.Audio: {
            var sMasterVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            sMasterVolume.Initialize(() => GameOptions.soundMasterVolume, scale => GameOptions.soundMasterVolume = (float)scale, config.masterVolumeOption.name);
            sMasterVolume.SetSliderProps(0f, 1f, .05f);
            RegisterDescription(sMasterVolume, new GameOptionDescriptionModel(config.masterVolumeOption.name, config.masterVolumeOption.description));

            var sEffectVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            sEffectVolume.Initialize(() => GameOptions.soundEffectsValue, scale => GameOptions.soundEffectsValue = (float)scale, config.effectsVolumeOption.name);
            sEffectVolume.SetSliderProps(0f, 1f, .05f);
            RegisterDescription(sEffectVolume, new GameOptionDescriptionModel(config.effectsVolumeOption.name, config.effectsVolumeOption.description));

            var sMusicVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            sMusicVolume.Initialize(() => GameOptions.soundMusicVolume, scale => GameOptions.soundMusicVolume = (float)scale, config.musicVolumeOption.name);
            sMusicVolume.SetSliderProps(0f, 1f, .05f);
            RegisterDescription(sMusicVolume, new GameOptionDescriptionModel(config.musicVolumeOption.name, config.musicVolumeOption.description));

            var sAmbientVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            sAmbientVolume.Initialize(() => GameOptions.soundAmbianceVolume, scale => GameOptions.soundAmbianceVolume = (float)scale, config.ambientVolumeOption.name);
            sAmbientVolume.SetSliderProps(0f, 1f, .05f);
            RegisterDescription(sAmbientVolume, new GameOptionDescriptionModel(config.ambientVolumeOption.name, config.ambientVolumeOption.description));

            var sUiVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
            sUiVolume.Initialize(() => GameOptions.soundUiVolume, scale => GameOptions.soundUiVolume = (float)scale, config.uiVolumeOption.name);
            sUiVolume.SetSliderProps(0f, 1f, .05f);
            RegisterDescription(sUiVolume, new GameOptionDescriptionModel(config.uiVolumeOption.name, config.uiVolumeOption.description));

            var sNFAudio = Create<EnumOptionUI>(OptionType.Enum);
            // The getter returns the OnOffSetting value directly, and the setter casts the
            // selected index back.
            sNFAudio.Initialize(() => GameOptions.nonFocusedAudio, v => GameOptions.nonFocusedAudio = (OnOffSetting)v, config.nonFocusedAudioOption.name);
            sNFAudio.SetEnumValues(onOffValues);
            RegisterDescription(sNFAudio, new GameOptionDescriptionModel(config.nonFocusedAudioOption.name, config.nonFocusedAudioOption.description));

            var sAlertsAudio = Create<EnumOptionUI>(OptionType.Enum);
            sAlertsAudio.Initialize(() => GameOptions.alertsAudio, v => GameOptions.alertsAudio = (OnOffSetting)v, config.alertsAudioOption.name);
            sAlertsAudio.SetEnumValues(onOffValues);
            RegisterDescription(sAlertsAudio, new GameOptionDescriptionModel(config.alertsAudioOption.name, config.alertsAudioOption.description));

			// Sets the order of the Audio page.
			options.Add(sMasterVolume);
			options.Add(sEffectVolume);
			options.Add(sMusicVolume);
			options.Add(sAmbientVolume);
			options.Add(sUiVolume);
			options.Add(sNFAudio);
			options.Add(sAlertsAudio);
			break;
		}

        // Fullscreen and resolution are created first but added near the end. The theme and camera
        // particle options use InitializeOption, so they come before them on the page.
        case OptionCategory.Graphics: {
            var sFullscreen = Create<EnumOptionUI>(OptionType.Enum);
            var sRes = Create<EnumOptionUI>(OptionType.Enum);
            if (!CachedManagerBehaviour<MainMenu>.instance.isIngame) {
                // Hidden themes are filtered out, so both the getter and the setter index this
                // filtered list rather than the full list of loaded themes.
                var visibleThemes = GameOptions.loadedThemes.Where(t => !t.hidden).ToList();
                // When a theme is forced, the control shows a single entry. Its getter always
                // returns 0 and its setter does nothing, so the player cannot change the theme.
                if (ManagerBehaviour<ThemeManager>.instance.forcedTheme) {
                    InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.themeOption.name, () => 0, value => {}, config.themeOption.description).SetEnumValues(new string[]{ ManagerBehaviour<ThemeManager>.instance.forcedTheme.displayName });
                } else {
                    // The getter returns -1 when rawTheme is not among the visible themes.
                    InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.themeOption.name, () => visibleThemes.IndexOf(GameOptions.rawTheme), value => GameOptions.rawTheme = visibleThemes[(int)value], config.themeOption.description).SetEnumValues(visibleThemes.Select(x => x.displayName).ToArray());
                }
            }

            // A bool toggle mapped to index 1 for true. The setter treats only index 1 as true.
            InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.cameraParticlesOption.name, () => GameOptions.cameraParticles ? 1 : 0, value => GameOptions.cameraParticles = (int)value == 1, config.cameraParticlesOption.description).SetEnumValues(onOffValues);            

            var sShadow = Create<EnumOptionUI>(OptionType.Enum);
            var sShadowQ = Create<EnumOptionUI>(OptionType.Enum);
            var sShadowDistance = Create<EnumOptionUI>(OptionType.Enum);
            var sAniso = Create<EnumOptionUI>(OptionType.Enum);
            var sAA = Create<EnumOptionUI>(OptionType.Enum);
            var sVsync = Create<EnumOptionUI>(OptionType.Enum);
            var sAO = Create<EnumOptionUI>(OptionType.Enum);
            var sBloom = Create<EnumOptionUI>(OptionType.Enum);
            var sVignette = Create<EnumOptionUI>(OptionType.Enum);
            var sClouds = Create<EnumOptionUI>(OptionType.Enum);
            var sFog = Create<EnumOptionUI>(OptionType.Enum);
            var sShargen = Create<EnumOptionUI>(OptionType.Enum);
            var sDof = Create<EnumOptionUI>(OptionType.Enum);
            var sTiltDist = Create<EnumOptionUI>(OptionType.Enum);
            var sTiltStr = Create<EnumOptionUI>(OptionType.Enum);

            // Reduces the screen modes to distinct width and height pairs, so modes that differ
            // only in refresh rate share one entry.
            this.resolutions = Screen.resolutions.Select(res => new Vector2Int(res.width, res.height)).Distinct().ToArray();
            // Puts the larger dimension in x. For example, 1080x1920 becomes 1920x1080. Vector2Int
            // is a struct, so the swapped copy has to be written back into the array.
            for (int i = 0; i < this.resolutions.Count(); i++) {
                var resa = this.resolutions[i];
                if (resa.y > resa.x) {
                    int tmpH = resa.y;
                    resa.y = resa.x;
                    resa. x = tmpH;
                    this.resolutions[i] = resa;
                }
            }

            // The getter looks up the stored width and height in the array. The setter copies both
            // dimensions from the chosen entry.
            sRes.Initialize(() => Vector2IntIndexOf(resolutions, GameOptions.screenResolutionWidth, GameOptions.screenResolutionHeight), res => { 
                var theRes = resolutions[(int)res];
                GameOptions.screenResolutionHeight = theRes.y;
                GameOptions.screenResolutionWidth = theRes.x;
            }, config.resolutionOption.name);
            // Labels are built from the same array in the same order, so label index i describes
            // resolutions[i].
            sRes.SetEnumValues(this.resolutions.Select(res => string.Format("{0}x{1}", res.x, res.y)).ToArray());
            sRes.SetDotsEnabled(false);
            // The third argument is true here, which is the position the InitializeOption overload
            // fills with performanceWarning. The same holds for shadow quality, shadow distance,
            // vsync, ambient occlusion, fog and depth of field.
            RegisterDescription(sRes, new GameOptionDescriptionModel(config.resolutionOption.name, config.resolutionOption.description, true));

            var fsValues = config.fullscreenOption.values;
            // FullScreenSetting is stored as is. The getter converts it to int, and the setter
            // casts the index back.
            sFullscreen.Initialize(() => (int)GameOptions.fullScreen, val => GameOptions.fullScreen = (FullScreenSetting)val, config.fullscreenOption.name);
            sFullscreen.SetEnumValues(fsValues);
            RegisterDescription(sFullscreen, new GameOptionDescriptionModel(config.fullscreenOption.name, config.fullscreenOption.description));

            var shadowFilteringValues = config.shadowFilteringOption.values;
            sShadow.Initialize(() => GameOptions.shadowSetting, val => GameOptions.shadowSetting = (ShadowSetting)val, config.shadowFilteringOption.name);
            sShadow.SetEnumValues(shadowFilteringValues);
            RegisterDescription(sShadow, new GameOptionDescriptionModel(config.shadowFilteringOption.name, config.shadowFilteringOption.description));

            var shadowQualityValues = config.shadowQualityOption.values;
            sShadowQ.Initialize(() => GameOptions.shadowResolutionSetting, val => GameOptions.shadowResolutionSetting = (ShadowResolutionSetting)val, config.shadowQualityOption.name);
            sShadowQ.SetEnumValues(shadowQualityValues);
            RegisterDescription(sShadowQ, new GameOptionDescriptionModel(config.shadowQualityOption.name, config.shadowQualityOption.description, true));

            // This local variable holds the labels from config and hides the static array of the
            // same name. The values come from GameOptionsUI.shadowDistanceValues, so the two
            // arrays must have the same length. For example, index 3 stores .6.
            var shadowDistanceValues = config.shadowDistanceOption.values;
            sShadowDistance.Initialize(() => Array.IndexOf(GameOptionsUI.shadowDistanceValues, GameOptions.shadowDistance), val => GameOptions.shadowDistance = GameOptionsUI.shadowDistanceValues[(int)val], config.shadowDistanceOption.name);
            sShadowDistance.SetEnumValues(shadowDistanceValues);
            RegisterDescription(sShadowDistance, new GameOptionDescriptionModel(config.shadowDistanceOption.name, config.shadowDistanceOption.description, true));

            var anisoValues = config.anisoOption.values;
            sAniso.Initialize(() => GameOptions.anisoSetting, val => GameOptions.anisoSetting = (AnisoSetting)val, config.anisoOption.name);
            sAniso.SetEnumValues(anisoValues);
            RegisterDescription(sAniso, new GameOptionDescriptionModel(config.anisoOption.name, config.anisoOption.description));

            var aaValues = config.aaOption.values;
            sAA.Initialize(() => GameOptions.aaSetting, val => GameOptions.aaSetting = (AntiAliasingSetting)val, config.aaOption.name);
            sAA.SetEnumValues(aaValues);
            RegisterDescription(sAA, new GameOptionDescriptionModel(config.aaOption.name, config.aaOption.description));

            // vsync, ambient occlusion, bloom, vignette and clouds all store OnOffSetting directly
            // and share the on/off labels.
            sVsync.Initialize(() => GameOptions.vSyncSetting, val => GameOptions.vSyncSetting = (OnOffSetting)val, config.vsyncOption.name);
            sVsync.SetEnumValues(onOffValues);
            RegisterDescription(sVsync, new GameOptionDescriptionModel(config.vsyncOption.name, config.vsyncOption.description, true));

            sAO.Initialize(() => GameOptions.ambientOcclusionSetting, val => GameOptions.ambientOcclusionSetting = (OnOffSetting)val, config.aoOption.name);
            sAO.SetEnumValues(onOffValues);
            RegisterDescription(sAO, new GameOptionDescriptionModel(config.aoOption.name, config.aoOption.description, true));

            sBloom.Initialize(() => GameOptions.bloomSetting, val => GameOptions.bloomSetting = (OnOffSetting)val, config.bloomOption.name);
            sBloom.SetEnumValues(onOffValues);
            RegisterDescription(sBloom, new GameOptionDescriptionModel(config.bloomOption.name, config.bloomOption.description));

            sVignette.Initialize(() => GameOptions.vignetteSetting, val => GameOptions.vignetteSetting = (OnOffSetting)val, config.vignetteOption.name);
            sVignette.SetEnumValues(onOffValues);
            RegisterDescription(sVignette, new GameOptionDescriptionModel(config.vignetteOption.name, config.vignetteOption.description));

            sClouds.Initialize(() => GameOptions.cloudsSetting, val => GameOptions.cloudsSetting = (OnOffSetting)val, config.cloudsOption.name);
            sClouds.SetEnumValues(onOffValues);
            RegisterDescription(sClouds, new GameOptionDescriptionModel(config.cloudsOption.name, config.cloudsOption.description));

            var fogValues = config.fogOption.values;
            // FogQuality is mapped by index, so its labels must follow the enum's order.
            sFog.Initialize(() => GameOptions.fogQuality, val => GameOptions.fogQuality = (FogQuality)val, config.fogOption.name);
            sFog.SetEnumValues(fogValues);
            RegisterDescription(sFog, new GameOptionDescriptionModel(config.fogOption.name, config.fogOption.description, true));

            var sharpenValues = config.sharpenOption.values;
            // Selected index i stores SharpenAmount with value i.
            sShargen.Initialize(() => GameOptions.sharpenAmount, val => GameOptions.sharpenAmount = (SharpenAmount)val, config.sharpenOption.name);
            sShargen.SetEnumValues(sharpenValues);
            RegisterDescription(sShargen, new GameOptionDescriptionModel(config.sharpenOption.name, config.sharpenOption.description));

            // A bool toggle: only index 1 turns depth of field on.
            sDof.Initialize(() => GameOptions.depthOfField ? 1 : 0, val => GameOptions.depthOfField = (int)val == 1, config.dofOption.name);
            sDof.SetEnumValues(onOffValues);
            RegisterDescription(sDof, new GameOptionDescriptionModel(config.dofOption.name, config.dofOption.description, true));

            // Both tilt-shift settings are mapped by index to their enums and use label arrays
            // from config.
            sTiltDist.Initialize(() => GameOptions.tiltShiftDistance, val => GameOptions.tiltShiftDistance = (TiltShiftDistance)val, config.tiltShiftDistanceOption.name);
            sTiltDist.SetEnumValues(config.tiltShiftDistanceOption.values);
            RegisterDescription(sTiltDist, new GameOptionDescriptionModel(config.tiltShiftDistanceOption.name, config.tiltShiftDistanceOption.description));

            sTiltStr.Initialize(() => GameOptions.tiltShiftStrength, val => GameOptions.tiltShiftStrength = (TiltShiftStrength)val, config.tiltShiftStrengthOption.name);
            sTiltStr.SetEnumValues(config.tiltShiftStrengthOption.values);
            RegisterDescription(sTiltStr, new GameOptionDescriptionModel(config.tiltShiftStrengthOption.name, config.tiltShiftStrengthOption.description));

            // Sets the order of the Graphics page after the theme and camera particle options.
            options.Add(sRes);
            options.Add(sFullscreen);
            options.Add(sShadow);
            options.Add(sShadowQ);
            options.Add(sShadowDistance);
            options.Add(sAniso);
            options.Add(sAA);
            options.Add(sVsync);
            options.Add(sAO);
            options.Add(sBloom);
            options.Add(sVignette);
            options.Add(sClouds);
            options.Add(sFog);
            options.Add(sShargen);
            options.Add(sDof);
            options.Add(sTiltDist);
            options.Add(sTiltStr);
            break;
        }
        }
    }

    /// <summary>
    /// The base class writes the control values into GameOptions. Apply then runs, and
    /// SyncLogicToUI refreshes the controls so they show whatever GameOptions holds after Apply.
    /// </summary>
    public override void SyncUIToLogic() {
        base.SyncUIToLogic();
        GameOptions.Apply();
        base.SyncLogicToUI();
    }

	/// <summary>
	/// Resets only the current category: it deletes that category's stored PlayerPrefs keys,
	/// refreshes the controls from GameOptions and then applies. Unlike SyncUIToLogic, the controls
	/// are refreshed before Apply.
	/// </summary>
	public void SetDefault() {
		// Starts empty, so a category value with no case below deletes nothing.
		string[] playerPrefsToUpdate = new string[0];
		switch (category) {
			case OptionCategory.Gameplay:
				playerPrefsToUpdate = GameOptions.gameplayPlayerPrefFields;
				break;
			case OptionCategory.Controls:
				playerPrefsToUpdate = GameOptions.controlsPlayerPrefFields;
				break;
			case OptionCategory.Audio:
				playerPrefsToUpdate = GameOptions.audioPlayerPrefFields;
				break;
			case OptionCategory.Graphics:
				playerPrefsToUpdate = GameOptions.graphicsPlayerPrefFields;
				break;
			case OptionCategory.Interface:
				playerPrefsToUpdate = GameOptions.interfacePlayerPrefFields;
				break;
		}
		foreach (string playerPrefName in playerPrefsToUpdate) {
            // Deleting a key removes the saved value. The setting then falls back to whatever
            // GameOptions produces when the key is absent.
            UnityEngine.PlayerPrefs.DeleteKey(playerPrefName);
		}
		SyncLogicToUI();
		GameOptions.Apply();
	}
}
}
