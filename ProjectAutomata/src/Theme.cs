/*
 * Holds a theme's look-and-feel settings and maps target objects to visualization providers. When
 * game data loads, it reads every VisualizationGroup and registers the groups that list this
 * theme. It then adds fallback groups only where a target and category still have no models.
 * Lookups by UI color key, network name and target object read those lists and that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    [Serializable]
    public class TextureVariationProvider : IVariationProvider<Texture2D> {
        public Texture2D texture2D;

        public Texture2D GetVariation(int seed = 0, VariationCategory category = null) {
            return texture2D;
        }
    }


    [CreateAssetMenu(menuName = "Rise of Industry/Themes/Theme")]
    public class Theme : ScriptableObject, IGameDataLoadedListener {
		[Tooltip("The name of the theme in the ui.")]
		public string displayName = "Theme";
        public bool seasonsEnabled = true;

		[Tooltip("Affects the ordering of the themes in the settings screen.\nThemes with a lower value are displayed first.")]
		public int uiOrder;
		public bool hidden;

		[Tooltip("Set a texture that will replace the terrain texture.")]
		public TextureVariationProvider terrainTexture;
		
		[Tooltip("Color sets used by the game UI. Currently we only use one set and it affects the main UI icons.\nThe set key has to be 'Hud'.")]
		public List<UIColorEntry> uiColors;

		public Texture2D uiColorRemapTexture;

		public HighlightOverrides highlightOverrides;

		public OverridableColor gridColor;

		public Sprite backgroundSprite;

		public ThemeAssetOverrides assetOverrides;
		
		[Tooltip("Can be used to customize the colors used by the connectivity networks (such as roads).")]
		public List<ConnectivityNetworkColorOverrides> networkColorOverrides;

		[Tooltip("A set of prefabs that will be instantiated whene this theme is selected.")]
		public List<GameObject> effectPrefabs;

		public PostProcessProfile postProcessingProfile;

		[Serializable]
		public class UIColorEntry {
			public string key;
			public UIColorVariationProvider provider;
		}
        
        [Serializable]
		public class ConnectivityNetworkColorOverrides {
			[Tooltip("The network this entry applies to.")]
			[GameDataObjectProperty(typeof(ConnectivityNetwork))]
			public ConnectivityNetwork network;

			[Tooltip("The color multiplier of the preview layer of the network.")]
			public Color previewLayerColorOverride;
		}

		[Serializable]
		public class HighlightOverrides {
			[Tooltip("Whether to override the color of the building AoE.")]
			public bool overrideHighlightColor;

			[Tooltip("The color of the building AoE if 'overrideHighlightColor' is true.")]
			public Color highlightColor;

			[Tooltip("The building outline color if 'overrideHighlightColor' is true.")]
			public Color highlightColorOutline;

			[Tooltip("Prefabs that are ignored by color overriding.")]
			[GameDataObjectProperty(typeof(Building))]
			public List<Building> blacklistedBuildings;

			public bool IsBlacklisted(Building prefab) {
				// Compares by list membership, so only the exact prefab objects listed are
				// excluded.
				return blacklistedBuildings.Contains(prefab);
			}
		}

		public UIColorVariationProvider GetUIColorProvider(string key) {
			// Keys match case-insensitively, so "hud" finds an entry keyed "Hud". Returns null
			// when no entry matches.
			return uiColors.FirstOrDefault(x => string.Equals(x.key, key, StringComparison.OrdinalIgnoreCase))?.provider;
		}

		public bool TryGetNetworkPreviewLayerColor(ConnectivityNetwork network, out Color color) {
			// On a miss, color stays black and false is returned. Entries are matched by network
			// name, and the first match wins.
			color = Color.black;
			
			foreach (var pair in networkColorOverrides) {
				if (pair.network?.networkName == network.networkName) {
					color = pair.previewLayerColorOverride;
					return true;
				}
			}
			
			return false;
		}

		public VisualizationProvider GetVisualizationProvider(Object target) {
			// Tries the object itself, then the GameObject of a component. A Building prefab
			// therefore finds groups that target either the component or its GameObject. Returns
			// null when neither is mapped.
			if (!_visualizationProviders.TryGetValue(target, out var provider)) {
				if (target is Component component) {
					_visualizationProviders.TryGetValue(component.gameObject, out provider);
				}
			}

			return provider;
		}

		public void OnGameDataLoaded() {
			InitializeVisualizationProviders();
		}

		private void InitializeVisualizationProviders() {
			// Cleared first, so each load rebuilds the map only from the current groups.
			_visualizationProviders.Clear();
			
			var groups = GameData.instance.GetAssets<VisualizationGroup>();
			foreach (var group in groups) {
				if (group.themes.Contains(this)) {
					_visualizationProviders.GetSafe(group.target).RegisterVisualizations(group.visualizations, group.category);
				}
			}
			
			// Fallback groups apply whatever themes they list, but only where the category is
			// still empty. Example: this theme registers uncategorized models for target X. A
			// fallback group for X with no category is then skipped, while one for X in category C
			// is added. Of two fallback groups for the same target and category, only the first is
			// added.
			foreach (var group in groups) {
				if (group.fallback) {
					var provider = _visualizationProviders.GetSafe(group.target);
					if (!provider.HasVisualizations(group.category)) {
						provider.RegisterVisualizations(group.visualizations, group.category);
					}
				}
			}
			
			ListPool<VisualizationGroup>.Return(groups);
		}

		[ContextMenu("Add UI Color Entry")]
		private void AddUIColorEntry() {
			uiColors.Add(new UIColorEntry {
				key = "Hud",
				provider = new UIColorVariationProvider {
					colors = new UIColorVariation {
						normal = Color.white,
						hover = Color.white,
						click = Color.white,
						active = Color.white,
						inactive = Color.white,
						disabled = Color.white,
					}
				}
			});
		}

		/// <summary>
		/// Keyed by a group's target object, filled in OnGameDataLoaded.
		/// </summary>
		private Dictionary<Object, VisualizationProvider> _visualizationProviders = new Dictionary<Object, VisualizationProvider>();
	}
}
