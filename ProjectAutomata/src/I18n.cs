/*
 * Singleton component that holds the current language's strings, plus a fallback dictionary from
 * the default language, and answers lookups by key, ignoring case. The instance is created on
 * demand on a DontDestroyOnLoad object, and Awake collects the Language assets from GameData.
 * Loading a language first loads the fallback once, then fills the current dictionary from that
 * language's LanguageData assets in ascending priority. It then raises languageChanged followed by
 * lateLanguageChanged. Get tries the current strings, then the fallback, then the caller's value;
 * until a language is loaded it returns only the caller's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class I18n : MonoBehaviour
	{
        public const string DEFAULT_LANGUAGE_KEYCODE = "en-US";
        private static I18n _instance;
		private static bool _quittingApp;

		public event Action<Language> languageChanged;

		public event Action<Language> lateLanguageChanged;

		private List<Language> languages;

		private Language _currentLanguage;

		private readonly Dictionary<string, string> _fallbackKeyValue =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private Dictionary<string, string> _currentLanguageKeyValue =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static I18n instance {
			get {
				// Once OnDestroy has run, this stays null for the rest of the session, so code
				// running during shutdown cannot create a new instance.
				if (_quittingApp) {
					return null;
				}

				if (!_instance) {
					var go = new GameObject("_I18n_");
					_instance = go.AddComponent<I18n>();
					DontDestroyOnLoad(go);
				}
				return _instance;
			}
		}

		public Language currentLanguage => _currentLanguage;

		public static ReadOnlyList<Language> GetLanguages() {
			return new ReadOnlyList<Language>(instance.languages);
		}

		public static void LoadLanguage(Language language) {
			instance._LoadLanguage(language);
		}

		public static void ReloadCurrentLanguage() {
			instance._ReloadCurrentLanguage();
		}

		public static string Get(string key, string fallbackValue = null) {
			return instance._Get(key, fallbackValue);
		}

		public void Awake() {
			// A second I18n anywhere, such as one placed in a scene, makes Awake throw.
			var instances = FindObjectsOfType<I18n>();
			if (instances.Length > 1) {
				throw new InvalidOperationException(
					"Duplicated I18n instance found! This object should _NOT_ be added to any scene."
				);
			}
			
			languages = new List<Language>();
			GameData.instance.GetAssets(languages);
		}

		public void EnableStringLengthDebugging(LocalizationLengthPatternTable lengthTable) {
			if (!_currentLanguage) {
				_LoadLanguage(languages[0]);
			}
			var newLanguageKeyValue = new Dictionary<string, string>(instance._currentLanguageKeyValue);
			foreach (var kvp in instance._currentLanguageKeyValue) {
				int length;
				if (lengthTable == null || !lengthTable.TryGetLength(kvp.Key, out length) || length < 2) {
					length = 2;
				}

				string newValue = $"@{"".PadRight(length - 2, 'X')}@";
				newLanguageKeyValue[kvp.Key] = newValue;
			}
			_currentLanguageKeyValue = newLanguageKeyValue;
		}

		/// <summary>
		/// Picks the language whose keycode is exactly "en-US", or otherwise the first collected
		/// language. At least one language must exist.
		/// </summary>
		public Language GetDefaultLanguage()
		{
			foreach (Language language in languages)
			{
				if (string.Equals(language.keycode, DEFAULT_LANGUAGE_KEYCODE))
				{
					return language;
				}
			}

			return languages[0];
		}

		private void _ReloadCurrentLanguage() {
			if (currentLanguage)
			{
				SetCurrentLanguage(currentLanguage);
			}
		}

		private void OnDestroy() {
			_quittingApp = true;
			_instance = null;
		}

		private void _LoadLanguage(Language language) {
			LoadFallbackLanguage();

			Debug.LogFormat("Loading language: {0}.", language.keycode);

			// Loading the already current language returns without raising events.
			// ReloadCurrentLanguage is the way to reload it and notify listeners.
			if (currentLanguage == language) {
				Debug.LogFormat("Language {0} already loaded.", language.keycode);
				return;
			}

			SetCurrentLanguage(language);
		}

		private void SetCurrentLanguage(Language language)
		{
			_currentLanguage = language;
			LoadLanguageKeyValue(_currentLanguage, _currentLanguageKeyValue);
			if (languageChanged != null) {
				languageChanged(_currentLanguage);
			}

			if (lateLanguageChanged != null) {
				lateLanguageChanged(_currentLanguage);
			}
		}

		private void LoadFallbackLanguage()
		{
			// Fallback language already loaded.
			if (_fallbackKeyValue.Count > 0) {
				return;
			}

			Debug.Log("Loading fallback language 'en-US'.");
			var fallbackLanguage = GetDefaultLanguage();
			LoadLanguageKeyValue(fallbackLanguage, _fallbackKeyValue);
		}

		private void LoadLanguageKeyValue(Language language, Dictionary<string, string> data)
		{
			data.Clear();
			// Later assets overwrite earlier ones. For example, the key "hello" at priority 0
			// "Hello" and at priority 5 "Hi" ends up as "Hi".
			IEnumerable<LanguageData> languageDataArray = GameData.instance.GetAssetsRO(typeof (LanguageData)).Cast<LanguageData>().Where(d => d.language == language).OrderBy(d => d.priority);
			foreach (LanguageData ld in languageDataArray) {
				foreach (LanguageData.LanguageKey key in ld.keys) {
					data[key.key] = key.value;
				}
			}
		}

		private string _Get(string key, string fallbackValue) {
			if (!_currentLanguage) return fallbackValue;
			if (!_currentLanguageKeyValue.TryGetValue(key, out string value)) {
				if (!_fallbackKeyValue.TryGetValue(key, out value)) {
					value = fallbackValue;
				}
			}

			return value;
		}
	}

}
