/*
 * Keeps player options in Unity PlayerPrefs behind static properties. Most getters read their own
 * "GameOptions_" key with a built-in default, and each setter writes the value back, so nothing is
 * cached except the theme list. Enum options are stored as their int and cast back on read. Apply
 * turns several of those ints into engine settings by using them as indexes into private mapping
 * arrays. It then saves the prefs, pushes values into QualitySettings, the screen, the audio
 * listener and the language loader, and raises GameOptionsApplied. The resolution getters check
 * the saved size against the display's list before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public static class GameOptions
{
	/// <summary>
	/// Filled by loadedThemes on first read and kept for the rest of the process; nothing here
	/// clears or refreshes it.
	/// </summary>
	private static List<Theme> _loadedThemes;

	public static string playerName
	{
		get
		{
			return PlayerPrefs.GetString("GameOptions_PlayerName", "My Corporation");
		}
		// Setters here write through PlayerPrefs without saving; the PlayerPrefs.Save call in
		// Apply flushes them to storage.
		set
		{
			PlayerPrefs.SetString("GameOptions_PlayerName", value);
		}
	}

	public static int playerColorIndex
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_ColorIndex", 0);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ColorIndex", value);
		}
	}

	/// <summary>
	/// Stored as the enum's int; a value outside the enum's named members reads back as an unnamed
	/// enum value, not an error.
	/// </summary>
	public static AntiAliasingSetting aaSetting
	{
		get
		{
			return (AntiAliasingSetting)PlayerPrefs.GetInt("GameOptions_AASetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AASetting", (int)value);
		}
	}

	public static OnOffSetting allowEdgeScroll
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_EdgeScroll", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_EdgeScroll", (int)value);
		}
	}

	/// <summary>
	/// Boolean view of allowEdgeScroll: only ON reads as true, and writes go to the same key.
	/// </summary>
	public static bool AllowEdgeScroll
	{
		get
		{
			return allowEdgeScroll == OnOffSetting.ON;
		}
		set
		{
			allowEdgeScroll = ((!value) ? OnOffSetting.OFF : OnOffSetting.ON);
		}
	}

	public static OnOffSetting ambientOcclusionSetting
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_AOSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AOSetting", (int)value);
		}
	}

	public static AnisoSetting anisoSetting
	{
		get
		{
			return (AnisoSetting)PlayerPrefs.GetInt("GameOptions_AnisoSetting", 2);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AnisoSetting", (int)value);
		}
	}

	public static float autosaveInterval
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_AutosaveInteval", 1800f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_AutosaveInteval", value);
		}
	}

	public static int autosaveSlots
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_AutosaveSlots", 3);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AutosaveSlots", value);
		}
	}

	public static bool logisticRequestsEnabled
	{
		get
		{
			// Unlike the other int-backed booleans, which treat only a stored 1 as true, any
			// nonzero value reads as true here; when unset, the value is false.
			return PlayerPrefs.GetInt("GameOptions_LogisticRequestsEnabled", 0) != 0;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_LogisticRequestsEnabled", value ? 1 : 0);
		}
	}

	public static TransportPriority transportPriority
	{
		get
		{
			return (TransportPriority)PlayerPrefs.GetInt("GameOptions_TransportPriority", 4);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_TransportPriority", (int)value);
		}
	}

	public static bool autoWhEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_AutoWH", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AutoWH", value ? 1 : 0);
		}
	}

	public static OnOffSetting bloomSetting
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_BloomSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_BloomSetting", (int)value);
		}
	}

	public static bool cameraParticles
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_CameraParticles", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_CameraParticles", value ? 1 : 0);
		}
	}

	public static OnOffSetting cloudsSetting
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_Clouds", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_Clouds", (int)value);
		}
	}

	private static readonly float[] colorGradingSettingMapping = new float[4] { 0f, -30f, -13f, 2f };

	public static FogQuality fogQuality
	{
		get
		{
			return (FogQuality)PlayerPrefs.GetInt("GameOptions_FogQuality", 2);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_FogQuality", (int)value);
		}
	}

	public static SharpenAmount sharpenAmount
	{
		get
		{
			return (SharpenAmount)PlayerPrefs.GetInt("GameOptions_Sharpen", 2);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_Sharpen", (int)value);
		}
	}

	public static bool depthOfField
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_DoF", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_DoF", value ? 1 : 0);
		}
	}

	/// <summary>
	/// Built on first access from GameData's Theme assets and sorted ascending by uiOrder, so index
	/// 0 holds the lowest uiOrder; later changes to the asset set are not picked up.
	/// </summary>
	public static List<Theme> loadedThemes
	{
		get
		{
			if (_loadedThemes == null)
			{
				_loadedThemes = new List<Theme>();
				GameData.instance.GetAssets<Theme>(_loadedThemes);
				_loadedThemes.Sort((Theme x, Theme y) => x.uiOrder.CompareTo(y.uiOrder));
			}
			return _loadedThemes;
		}
	}

	public static Theme rawTheme
	{
		get
		{
			// The cached list is used only to detect an empty set of themes; the lookup and the
			// fallback query GameData directly.
			if (loadedThemes.Count == 0)
			{
				Debug.LogError("No themes found in the GDB!");
				return null;
			}
			string @string = PlayerPrefs.GetString("GameOptions_Theme", string.Empty);
			Theme theme = GameData.instance.GetAsset<Theme>(@string);
			// Unity's Object-to-bool conversion is false for null or destroyed objects, so an
			// unknown saved name falls back to the theme with the lowest uiOrder. That theme comes
			// from a fresh GetAssetsRO query, not from the cache.
			if (!theme)
			{
				theme = (from t in GameData.instance.GetAssetsRO(typeof(Theme)).Cast<Theme>()
					orderby t.uiOrder
					select t).First();
			}
			return theme;
		}
		set
		{
			// Stores only the asset name, which the getter resolves back through GetAsset<Theme>.
			PlayerPrefs.SetString("GameOptions_Theme", value.name);
		}
	}

	public static HelpType helpType
	{
		get
		{
			return (HelpType)PlayerPrefs.GetInt("GameOptions_HelpType", 2);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_HelpType", (int)value);
		}
	}

	public static CurrencyFormat currencyFormat
	{
		get
		{
			return (CurrencyFormat)PlayerPrefs.GetInt("GameOptions_CurrencyFormat", 1);
		}
		set
		{
			// Clamps from above only: a value of 3 is stored as 1, while 0 and negative values
			// pass through unchanged.
			PlayerPrefs.SetInt("GameOptions_CurrencyFormat", Mathf.Min((int)value, 1));
		}
	}

	public static bool demolishConfirmation
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_DemolishConfirmation", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_DemolishConfirmation", value ? 1 : 0);
		}
	}

	public static float edgeScrollingSpeed
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_EdgeScrollingSpeed", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_EdgeScrollingSpeed", value);
		}
	}

	public static float flybyMovementSpeed
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_FlybyMovementSpeed", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_FlybyMovementSpeed", value);
		}
	}

	public static float flybySensitivity
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_FlybySensitivity", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_FlybySensitivity", value);
		}
	}

	public static bool slowGameOnAuctions
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_SlowGameOnAuctions", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_SlowGameOnAuctions", value ? 1 : 0);
		}
	}

	public static FullScreenSetting fullScreen
	{
		get
		{
			return (FullScreenSetting)PlayerPrefs.GetInt("GameOptions_FullScreen", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_FullScreen", (int)value);
		}
	}

	public static Language language
	{
		get
		{
			string keycode = PlayerPrefs.GetString("GameOptions_Language", "en-US");
			// Returns null when no language from I18n has the saved keycode; Apply passes that
			// result straight to I18n.LoadLanguage.
			return I18n.GetLanguages().FirstOrDefault((Language x) => x.keycode == keycode);
		}
		set
		{
			PlayerPrefs.SetString("GameOptions_Language", value.keycode);
		}
	}

	public static bool mouseBuildingRotation
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_MouseBuildingRotation", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_MouseBuildingRotation", value ? 1 : 0);
		}
	}

	public static OnOffSetting mousePanningInvert
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_MousePanInvert", 0);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_MousePanInvert", (int)value);
		}
	}

	public static int screenResolutionHeight
	{
		get
		{
			// Validation runs first and may rewrite both size keys, so the default here applies
			// only while the key is still unset. In that case validation checked the current
			// screen size, but this default is the last entry of Screen.resolutions.
			ValidateScreenResolution();
			return PlayerPrefs.GetInt("GameOptions_ScreenHeight", Screen.resolutions.Last().height);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ScreenHeight", value);
		}
	}

	public static int screenResolutionWidth
	{
		get
		{
			// Like the height getter, every read reruns validation and may write both keys.
			ValidateScreenResolution();
			return PlayerPrefs.GetInt("GameOptions_ScreenWidth", Screen.resolutions.Last().width);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ScreenWidth", value);
		}
	}

	public static float shadowDistance
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_ShadowDistance", 750f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_ShadowDistance", value);
		}
	}

	/// <summary>
	/// Indexes shadowSettingMapping with the raw stored int: stored 1 gives ShadowQuality.HardOnly,
	/// and a stored value outside 0 to 2 throws IndexOutOfRangeException.
	/// </summary>
	public static ShadowQuality shadowQualityUnitySetting => shadowSettingMapping[(int)shadowSetting];

	public static ShadowResolutionSetting shadowResolutionSetting
	{
		get
		{
			return (ShadowResolutionSetting)PlayerPrefs.GetInt("GameOptions_ShadowResolutionSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ShadowResolutionSetting", (int)value);
		}
	}

	public static ShadowSetting shadowSetting
	{
		get
		{
			return (ShadowSetting)PlayerPrefs.GetInt("GameOptions_ShadowSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ShadowSetting", (int)value);
		}
	}

	public static OnOffSetting showExpensePopups
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_ShowExpensePopups", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ShowExpensePopups", (int)value);
		}
	}

	public static OnOffSetting showIncomePopups
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_ShowIncomePopups", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_ShowIncomePopups", (int)value);
		}
	}

	public static bool skipIntro
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_SkipIntro", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_SkipIntro", value ? 1 : 0);
		}
	}

	public static float soundEffectsValue
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_SoundEffectsVolume", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_SoundEffectsVolume", value);
		}
	}

	public static float soundAmbianceVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_SoundAmbianceVolume", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_SoundAmbianceVolume", value);
		}
	}

	public static float soundMasterVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_SoundMasterVolume", 0.6f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_SoundMasterVolume", value);
		}
	}

	public static float soundMusicVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_MusicVolume", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_MusicVolume", value);
		}
	}

	public static float soundUiVolume
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_UiSoundVolume", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_UiSoundVolume", value);
		}
	}

	public static OnOffSetting alertsAudio
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_AlertsAudio", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AlertsAudio", (int)value);
		}
	}

	public static OnOffSetting nonFocusedAudio
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_NonFocusedAudio", 0);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_NonFocusedAudio", (int)value);
		}
	}

	public static bool missingInputAlerts
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_MissingInputAlerts", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_MissingInputAlerts", value ? 1 : 0);
		}
	}

	public static bool storageFullAlerts
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_StorageFullAlerts", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_StorageFullAlerts", value ? 1 : 0);
		}
	}

	public static float uiScale
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_UIScale", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_UIScale", value);
		}
	}

	public static OnOffSetting vignetteSetting
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_VignetteSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_VignetteSetting", (int)value);
		}
	}

	public static OnOffSetting vSyncSetting
	{
		get
		{
			return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_VSyncSetting", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_VSyncSetting", (int)value);
		}
	}

	public static float zoomSpeed
	{
		get
		{
			return PlayerPrefs.GetFloat("GameOptions_ZoomSpeed", 1f);
		}
		set
		{
			PlayerPrefs.SetFloat("GameOptions_ZoomSpeed", value);
		}
	}

	public static bool autoSendToShop
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_AutoSendToShop", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AutoSendToShop", value ? 1 : 0);
		}
	}

	public static TiltShiftDistance tiltShiftDistance
	{
		get
		{
			return (TiltShiftDistance)PlayerPrefs.GetInt("GameOptions_TiltShiftDistance", 1);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_TiltShiftDistance", (int)value);
		}
	}

	public static TiltShiftStrength tiltShiftStrength
	{
		get
		{
			return (TiltShiftStrength)PlayerPrefs.GetInt("GameOptions_TiltShiftStrength", 0);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_TiltShiftStrength", (int)value);
		}
	}

	public static CameraAngle cameraAngle
	{
		get
		{
			return (CameraAngle)PlayerPrefs.GetInt("GameOptions_CameraAngle", 2);
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_CameraAngle", (int)value);
		}
	}

	public static bool autoWaitTillFull
	{
		get
		{
			return PlayerPrefs.GetInt("GameOptions_AutoWaitTilFull", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_AutoWaitTilFull", value ? 1 : 0);
		}
	}

	public static string gameModule
	{
		get
		{
			return PlayerPrefs.GetString("GameOptions_GameModule", null);
		}
		set
		{
			PlayerPrefs.SetString("GameOptions_GameModule", value);
		}
	}

	public static bool seasons
	{
		get
		{
			if (PlayerPrefs.GetInt("GameOptions_Seasons", 1) == 1)
			{
				// True only when the pref is 1 and the current theme allows seasons; with no theme
				// set, the pref alone decides.
				return ManagerBehaviour<ThemeManager>.instance.theme?.seasonsEnabled ?? true;
			}
			return false;
		}
		set
		{
			PlayerPrefs.SetInt("GameOptions_Seasons", value ? 1 : 0);
		}
	}

	/// <summary>
	/// Pref key names grouped by options category; these strings must stay identical to the keys
	/// the properties above use.
	/// </summary>
	public static readonly string[] playerInfo = new string[2] { "GameOptions_PlayerName", "GameOptions_ColorIndex" };

	public static readonly string[] audioPlayerPrefFields = new string[5] { "GameOptions_MusicVolume", "GameOptions_SoundEffectsVolume", "GameOptions_SoundMasterVolume", "GameOptions_UiSoundVolume", "GameOptions_SoundAmbianceVolume" };

	public static readonly string[] controlsPlayerPrefFields = new string[8] { "GameOptions_EdgeScroll", "GameOptions_EdgeScrollingSpeed", "GameOptions_FlybyMovementSpeed", "GameOptions_FlybySensitivity", "GameOptions_MouseBuildingRotation", "GameOptions_MousePanInvert", "GameOptions_ZoomSpeed", "GameOptions_CameraAngle" };

	public static readonly string[] gameplayPlayerPrefFields = new string[12]
	{
		"GameOptions_AutoWH", "GameOptions_AutosaveInteval", "GameOptions_AutosaveSlots", "GameOptions_EnableAnalytics", "GameOptions_Language", "GameOptions_LogisticRequestsEnabled", "GameOptions_SkipIntro", "GameOptions_TransportPriority", "GameOptions_AutoSendToShop", "GameOptions_AutoWaitTilFull",
		"GameOptions_GameModule", "GameOptions_Seasons"
	};

	public static readonly string[] graphicsPlayerPrefFields = new string[19]
	{
		"GameOptions_AASetting", "GameOptions_AOSetting", "GameOptions_AnisoSetting", "GameOptions_BloomSetting", "GameOptions_CameraParticles", "GameOptions_Clouds", "GameOptions_ColorGrading", "GameOptions_FogQuality", "GameOptions_FullScreen", "GameOptions_ScreenWidth",
		"GameOptions_ScreenHeight", "GameOptions_ShadowDistance", "GameOptions_ShadowResolutionSetting", "GameOptions_ShadowSetting", "GameOptions_Theme", "GameOptions_VSyncSetting", "GameOptions_VignetteSetting", "GameOptions_TiltShiftDistance", "GameOptions_TiltShiftStrength"
	};

	public static readonly string[] interfacePlayerPrefFields = new string[7] { "GameOptions_CurrencyFormat", "GameOptions_DemolishConfirmation", "GameOptions_ShowExpensePopups", "GameOptions_ShowIncomePopups", "GameOptions_StorageFullAlerts", "GameOptions_MissingInputAlerts", "GameOptions_UIScale" };

	/// <summary>
	/// Apply uses each stored enum int directly as an index, so the enum member order must match
	/// these arrays; anisoSetting's default of 2 selects ForceEnable.
	/// </summary>
	private static readonly AnisotropicFiltering[] anisoSettingMapping = new AnisotropicFiltering[3]
	{
		AnisotropicFiltering.Disable,
		AnisotropicFiltering.Enable,
		AnisotropicFiltering.ForceEnable
	};

	private static readonly FullScreenMode[] fullScreenMapping = new FullScreenMode[3]
	{
		FullScreenMode.Windowed,
		FullScreenMode.FullScreenWindow,
		FullScreenMode.ExclusiveFullScreen
	};

	private static readonly ShadowResolution[] shadowResolutionSettingMapping = new ShadowResolution[4]
	{
		ShadowResolution.Low,
		ShadowResolution.Medium,
		ShadowResolution.High,
		ShadowResolution.VeryHigh
	};

	private static readonly ShadowQuality[] shadowSettingMapping = new ShadowQuality[3]
	{
		ShadowQuality.Disable,
		ShadowQuality.HardOnly,
		ShadowQuality.All
	};

	/// <summary>
	/// A stored 0 or 1 maps to the same vSyncCount; any other stored int throws in Apply.
	/// </summary>
	private static readonly int[] vSyncSettingMapping = new int[2] { 0, 1 };

	public static event System.Action GameOptionsApplied;

	public static void Apply()
	{
		// Saving first flushes every pending setter write to storage before the values are read
		// back and applied.
		PlayerPrefs.Save();
		// All four lookups happen before any engine setting changes, so an out-of-range stored int
		// throws here and leaves the engine untouched.
		ShadowQuality shadowQuality = shadowSettingMapping[(int)shadowSetting];
		AnisotropicFiltering anisotropicFiltering = anisoSettingMapping[(int)anisoSetting];
		int vSyncCount = vSyncSettingMapping[(int)vSyncSetting];
		ShadowResolution shadowResolution = shadowResolutionSettingMapping[(int)shadowResolutionSetting];
		// Fog is switched off on every Apply; fogQuality is not read here.
		RenderSettings.fog = false;
		// Each QualitySettings property is assigned only when it differs from the current value,
		// so repeated Apply calls leave unchanged settings alone.
		if (QualitySettings.shadows != shadowQuality)
		{
			QualitySettings.shadows = shadowQuality;
		}
		if (QualitySettings.anisotropicFiltering != anisotropicFiltering)
		{
			QualitySettings.anisotropicFiltering = anisotropicFiltering;
		}
		if (QualitySettings.vSyncCount != vSyncCount)
		{
			QualitySettings.vSyncCount = vSyncCount;
		}
		if (QualitySettings.shadowResolution != shadowResolution)
		{
			QualitySettings.shadowResolution = shadowResolution;
		}
		// The resolution is applied next, then volume and language; the event fires last, so
		// listeners see every setting already in place.
		ApplyResolution();
		AudioListener.volume = soundMasterVolume;
		I18n.LoadLanguage(language);
		GameOptionsApplied?.Invoke();
	}

	public static void ApplyResolution()
	{
		FullScreenMode fullScreenMode = fullScreenMapping[(int)fullScreen];
		int height = screenResolutionHeight;
		int width = screenResolutionWidth;
		// A saved portrait size is swapped to landscape and forced windowed: a saved 1080 wide by
		// 1920 high becomes SetResolution(1920, 1080, Windowed). The swap rereads both properties,
		// which reruns validation.
		if (height > width)
		{
			fullScreenMode = FullScreenMode.Windowed;
			height = screenResolutionWidth;
			width = screenResolutionHeight;
		}
		// SetResolution is called only when the width, height or mode differs from the current
		// screen.
		if (Screen.width != width || Screen.height != height || Screen.fullScreenMode != fullScreenMode)
		{
			Screen.SetResolution(width, height, fullScreenMode);
		}
	}

	private static void ValidateScreenResolution()
	{
		// An unset key falls back to the current screen size, so a first run at a listed
		// resolution writes nothing.
		int screenWidth = PlayerPrefs.GetInt("GameOptions_ScreenWidth", Screen.width);
		int screenHeight = PlayerPrefs.GetInt("GameOptions_ScreenHeight", Screen.height);
		// If the saved pair is not in Screen.resolutions, both keys are replaced with the last
		// listed entry; a saved 1366 by 768 missing from the list becomes that entry's size. These
		// writes are not saved until Apply.
		if (!Utils.Any(Screen.resolutions, (Resolution x) => x.width == screenWidth && x.height == screenHeight))
		{
			Resolution resolution = Screen.resolutions.Last();
			screenResolutionWidth = resolution.width;
			screenResolutionHeight = resolution.height;
		}
	}
}
