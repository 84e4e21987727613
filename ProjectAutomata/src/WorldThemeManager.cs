/*
 * Extends theme switching with world effects. On each theme change it sets the post-process
 * volume's profile from the theme. It also replaces the effect objects with fresh copies of the
 * theme's effect prefabs, parented here. Every frame, before the base check for a theme change,
 * the effects are shown or hidden by the cameraParticles option. A reset clears the profile but
 * leaves the effects in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;


namespace ProjectAutomata {
	public class WorldThemeManager : ThemeManager {
		private List<GameObject> _effects = new List<GameObject>();

		public PostProcessVolume themePostProcessVolume;

		protected override void Update() {
			// Runs before base.Update, so effects created by a theme change this frame are toggled
			// on the next frame.
			foreach (var effect in _effects) {
				effect.SetActive(GameOptions.cameraParticles);
			}
			base.Update();
		}

		protected override void OnThemeChanged(Theme newTheme) {
			base.OnThemeChanged(newTheme);

			// The theme property already holds newTheme, since ChangeTheme assigns it before
			// calling this.
			themePostProcessVolume.sharedProfile = theme.postProcessingProfile;

			InstantiateEffects(newTheme);
		}

		protected override void OnThemeReset() {
			base.OnThemeReset();
			themePostProcessVolume.sharedProfile = null;
		}

		private void InstantiateEffects(Theme theme) {
			// Old effect objects are destroyed and dropped from the list.
			foreach (var oldEffect in _effects) {
				Destroy(oldEffect);
			}
			_effects.Clear();
			foreach (var prefab in theme.effectPrefabs) {
				var effect = Instantiate(prefab, transform);
				_effects.Add(effect);
			}
		}
	}
}
