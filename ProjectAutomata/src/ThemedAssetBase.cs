/*
 * Serializable wrappers for an asset reference whose value the active theme's asset overrides can
 * swap. The value getter caches the resolved asset and re-resolves only when
 * ThemeManager.themeVersion differs from the version it last saw. As a result, each theme change
 * costs one lookup per wrapper, on its next read. The typed subclasses fix T for sprites, SVGs,
 * textures, audio, playlists and materials.
 */
using System;
using SVGImporter;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ProjectAutomata {
	public abstract class ThemedAssetBase {
		/// <summary>
		/// Lets code read any wrapper's value as a plain Object without knowing T.
		/// </summary>
		public abstract Object GetValue();
	}

	[Serializable]
	public class ThemedAsset<T> : ThemedAssetBase where T : Object{
		/// <summary>
		/// True when a default is assigned and not destroyed.
		/// </summary>
		public bool hasDefault => _defaultValue;
		
		public T value {
			get {
				// _themeVersion starts at 0 and is not serialized, while themeVersion starts at 1,
				// so the first read always resolves. A reset to a null theme leaves the version
				// unchanged, so the previous theme's value stays cached.
				if (_themeVersion != ThemeManager.themeVersion) {
					// Without a manager, a theme or asset overrides, the unmodified default is
					// used.
					if (ManagerBehaviour<ThemeManager>.instance && ManagerBehaviour<ThemeManager>.instance.theme && ManagerBehaviour<ThemeManager>.instance.theme.assetOverrides) {
						_value = ManagerBehaviour<ThemeManager>.instance.theme.assetOverrides.GetReplacement(_defaultValue);
					} else {
						_value = _defaultValue;
					}
					_themeVersion = ThemeManager.themeVersion;
				}
				
				return _value;
			}
		}

		public ThemedAsset(T defaultValue) {
			_defaultValue = defaultValue;
		}

		[SerializeField]
		private T _defaultValue;
		private T _value;
		[NonSerialized]
		private int _themeVersion;

		public override Object GetValue() {
			return value;
		}

		/// <summary>
		/// A null wrapper converts to null rather than throwing.
		/// </summary>
		public static implicit operator T(ThemedAsset<T> asset) => asset == null ? default : asset.value;
	}

	[Serializable]
	public class ThemedObject : ThemedAsset<Object> {
		public ThemedObject(Object defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedSVGAsset : ThemedAsset<SVGAsset> {
		public ThemedSVGAsset(SVGAsset defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedSprite : ThemedAsset<Sprite> {
		public ThemedSprite(Sprite defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedTexture : ThemedAsset<Texture> {
		public ThemedTexture(Texture defaultValue) : base(defaultValue) {
		}
	}

	
	[Serializable]
	public class ThemedAudioClip : ThemedAsset<AudioClip> {
		public ThemedAudioClip(AudioClip defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedAudioEvent : ThemedAsset<AudioEvent> {
		public ThemedAudioEvent(AudioEvent defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedMusicPlaylist : ThemedAsset<MusicPlaylist> {
		public ThemedMusicPlaylist(MusicPlaylist defaultValue) : base(defaultValue) {
		}
	}

	[Serializable]
	public class ThemedMaterial : ThemedAsset<Material> {
		public ThemedMaterial(Material defaultValue) : base(defaultValue) {
		}
	}
}
