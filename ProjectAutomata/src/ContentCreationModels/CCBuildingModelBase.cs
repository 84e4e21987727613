/*
 * Holds the data every building model shares and copies it onto the Building. Asset names are
 * resolved into a particle system, icons, sprites, an audio event, a category and tags.
 * CCBuildingModel calls this LoadData before its own steps, so all of this is in place before its
 * component wiring.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCBuildingModelBase : CCGameObjectEntityModel<Building>
	{
		public string visualization;
		public string buildingName;
		public string buildingPanelName;
		public string description;
		public float baseCost;
		public string spawnDust;
		public int uiOrder;
		public string svgIcon;
		public string constructionBarIcon;
		[CCMValidationFieldAlias("buildingPanelHeaderImage")] public string headerImage;
		public string placementClip;
		public string[] tags;
		public string category;

		/// <summary>
		/// Name prefixes of the nine smoke children; LoadData stores the matching children's game
		/// objects in obj.onlyEnabledOnBuildingRunning.
		/// </summary>
		public string[] onlyEnabledOnBuildingRunning =
		{
			"SmokeHighHigh", "SmokeHighLow", "SmokeHighMedium",
			"SmokeLowHigh", "SmokeLowLow", "SmokeLowMedium",
			"SmokeMediumHigh", "SmokeMediumLow", "SmokeMediumMedium"
		};

		public override void LoadData()
		{
			ContentCreationUtil.AddVisualization(visualization, go);
			obj.buildingName = buildingName;
			obj.buildingPanelName = buildingPanelName;
			obj.description = description;
			obj.baseCost = baseCost;
			obj.spawnDust = ContentCreationUtil.ResolveAsset<GameObject>(spawnDust).GetComponent<ParticleSystem>();
			obj.uiOrder = uiOrder;
			obj.svgIcon = new ThemedSVGAsset(ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon));
			obj.constructionBarIcon = new ThemedSprite(ContentCreationUtil.ResolveAsset<Sprite>(constructionBarIcon));
			obj.buildingPanelHeaderImage = new ThemedSprite(ContentCreationUtil.ResolveAsset<Sprite>(headerImage));
			obj.placementAudioEvent = new ThemedAudioEvent(CreatePlacementAudioEvent());
			obj.category = ContentCreationUtil.ResolveGameDataAsset<DataCategory>(category);
			obj.tags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(tags).ToArray();
			
			// Prefixes with no matching child are dropped by the Where, so a building without
			// smoke children gets an empty array rather than null entries.
			var transformsToDestroy = this.onlyEnabledOnBuildingRunning
				.Select(x => Utils.FindChildWithNameStartingWith(go, x))
				.Where(x => x)
				.Select(x => x.gameObject)
				.ToArray();

			obj.onlyEnabledOnBuildingRunning = transformsToDestroy;
			obj.buildingStateFlags = BuildingStateFlags.None;
		}

		/// <summary>
		/// Returns null when the clip name resolves to nothing, and LoadData still wraps that null
		/// in a ThemedAudioEvent. Otherwise it returns a new event holding that one clip, with
		/// volume and pitch each given the range 1.0 to 1.0.
		/// </summary>
		private AudioEvent CreatePlacementAudioEvent()
		{
			var clip = ContentCreationUtil.ResolveAsset<AudioClip>(this.placementClip);

			if (!clip)
			{
				return null;
			}

			var @event = ScriptableObject.CreateInstance<SimpleAudioEvent>();

			@event.clips = new[] {clip};
			@event.volume = new RangedFloat(1.0f, 1.0f);
			@event.pitch = new RangedFloat(1.0f, 1.0f);

			return @event;
		}
	}
}
