/*
 * Keeps the active theme in step with the desired theme, checked at startup and every frame. A
 * forced theme wins: first an active tutorial's theme, then the current game module's theme, and
 * otherwise the player's option. A switch to a non-null theme increments the static themeVersion,
 * restarts the music and applies the theme's UI color remap. A switch to null logs an error and
 * calls OnThemeReset. themeChanged fires in both cases. ThemedAsset compares themeVersion to
 * decide when to re-resolve its overrides.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
	public class ThemeManager : ManagerBehaviour<ThemeManager> {

		public UIColorRemapManager colorRemapManager;

		public Theme forcedTheme {
			get {
				// The tutorial applies only while it is active and has a theme set; otherwise the
				// current module's theme is used, if any.
				var tutorialManager = TutorialManager.instance;
				if(tutorialManager && tutorialManager.isTutorialActive && tutorialManager.forceTheme) {
					return tutorialManager.forceTheme;
				}

				var gameModuleRepository = GameModuleRepository.instance;
				if(gameModuleRepository && gameModuleRepository.currentModule && gameModuleRepository.currentModule.theme) {
					return gameModuleRepository.currentModule.theme;
				}

				return null;
			}
		}

		public Theme theme => _theme;

		public Theme GetDesiredTheme() {
			var theme = forcedTheme;
			if (!theme) {
				return GameOptions.rawTheme;
			}

			return theme;
		}

		protected override void InitializeSingletonInstance() {
			UpdateTheme();
		}

		protected virtual void Update() {
			UpdateTheme();
		}

		private void UpdateTheme() {
			var desiredTheme = GetDesiredTheme();

			// ChangeTheme runs only when the theme differs, so most frames cost just the
			// desired-theme lookup.
			if (theme != desiredTheme) {
				ChangeTheme(desiredTheme);
			}
		}
		
		private void ChangeTheme(Theme theme) {
			_theme = theme;
			if (!this.theme) {
				Debug.LogError("Changed to null theme!");
				OnThemeReset();
				themeChanged?.Invoke(this.theme);
				return;
			}
			
			// Bumped only for non-null themes. Starting at 1, it never equals a ThemedAsset's
			// initial 0, so every asset resolves on its first read.
			themeVersion++;
			OnThemeChanged(this.theme);
			themeChanged?.Invoke(this.theme);
		}

		protected virtual void OnThemeChanging(Theme oldTheme) {
			
		}

		protected virtual void OnThemeChanged(Theme newTheme) {
			var musicSoundManager = MusicSoundManager.instance;
			musicSoundManager.Restart();

			colorRemapManager.SetUiColorRemap(newTheme.uiColorRemapTexture);
		}

		protected virtual void OnThemeReset() {
		}

		public static int themeVersion { get; private set; } = 1;

		/// <summary>
		/// Invoked when the theme changes or is reset
		/// </summary>
		public static event Action<Theme> themeChanged;
		
		/// <summary>
		/// Serialized under a DEBUG header, so the live theme shows in the inspector.
		/// </summary>
		[Header("DEBUG")]
		[SerializeField]
		private Theme _theme;
	}
}
