/*
 * Presents a static world event that is built from a list of effects. The constructor makes one
 * effect view model per effect. The display name is derived from those effects and cached.
 * MoveCamera cycles through the active player's buildings that the effects apply to. Localized
 * strings, tag names and description formats are all read through the parent manager view model.
 */
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;
using Object = System.Object;

namespace ProjectAutomata
{
	public class GenericWorldEventViewModel : WorldEventViewModel
	{
		
		private string _displayName;
		public WorldEventManagerViewModel parentViewModel { get; set; }
		
		/// <summary>
		/// If the event is not a StaticWorldEvent, each access yields a new empty list, so the
		/// loops over it do nothing.
		/// </summary>
		private List<WorldEventEffect> eventEffects => (worldEvent as StaticWorldEvent)?.effects ?? new List<WorldEventEffect>();
		
		
		public GenericWorldEventViewModel(StaticWorldEvent worldEvent, WorldEventManagerViewModel parentViewModel) : base(worldEvent)
		{
			this.parentViewModel = parentViewModel;
			foreach(var effect in eventEffects)
				effects.Add(new WorldEventEffectViewModel(effect, effect.data, worldEvent.data, this, parentViewModel));
		}

		public override string eventName
		{
			get
			{
				// An empty name counts as not cached, so an event without data recomputes its name
				// on every read.
				if (string.IsNullOrEmpty(_displayName))
					_displayName = GetDisplayName();
				return _displayName;
			}
		}

		public string allBuildingsString => parentViewModel.uiLocalizedText.allBuildings;
		public string productsString => parentViewModel.uiLocalizedText.productsString;

		public string GetTagName<T>(Tag<T> tag) where T : Tag<T>
        {
			return parentViewModel.GetTagName(tag);
        }
		/// <summary>
		/// This is the index where the next MoveCamera scan starts, so repeated calls step through
		/// the matching buildings in turn.
		/// </summary>
		int _nextTargetBuildingIndex;
		public override void MoveCamera() {
			Region region = null;
			foreach (var effect in eventEffects)
			{
				region = effect.region;
				if (region != null)
					break;
			}

			var buildingTypes = HashSetPool<Building>.Get();
			foreach (var effect in eventEffects)
			{
				foreach (var building in effect.buildings)
					buildingTypes.Add(building);
			}
			
			Building targetBuilding = null;
			var buildingManagerList = ManagerBehaviour<BuildingManager>.instance.buildingsList;
			
			// The scan wraps with modulo from the saved index. With 5 buildings and a saved index
			// of 3, it visits 3, 4, 0, 1, 2. A hit at 4 stores 5, which wraps to 0 on the next
			// call. An empty list skips the loop, so there is no modulo by zero.
			for (var i = 0; i < buildingManagerList.Count; i++)
			{
				var index = (i + _nextTargetBuildingIndex) % buildingManagerList.Count;
				var building = buildingManagerList[index];

				if (building.buildingOwner != Player.activeActor)
					continue;
				
				if (region != null && building.region != region)
					continue;
				
				if (buildingTypes.Contains(building.prefab))
				{
					targetBuilding = building;
					_nextTargetBuildingIndex = index + 1;
					break;
				}
			}

			// If no owned building matches, the region's regional building becomes the target.
			if (targetBuilding == null && region != null)
				targetBuilding = region.regionalBuilding;
			
			if(targetBuilding != null)
				ManagerBehaviour<CameraManager>.instance.LookAt(targetBuilding, LookAtMovementType.ANIMATED, 1.0F);

			HashSetPool<Building>.Return(buildingTypes);
		}
		
		private string GetDisplayName()
		{
			if(worldEvent == null || worldEvent.data == null)
			{
				_displayName = string.Empty;
				return _displayName;
			}

			// With several effects the plain event name is returned. With one effect that has
			// exactly one product, building or recipe, the result is "X (Y)" for event name X and
			// target Y. Otherwise it is again the plain name.
			if (eventEffects.Count > 1)
			{
				return worldEvent.data.eventName;
			}

			Object target = null;
			if (eventEffects.Count > 0)
			{
				var effect = eventEffects[0];
				switch (effect.data.type)
				{
					case WorldEventEffectType.ProductPrice:
					case WorldEventEffectType.Demand:
					{
						if (effect.products.Count == 1)
							target = effect.products.First().productName;
						break;
					}
					case WorldEventEffectType.BuildingEfficiency:
					case WorldEventEffectType.Upkeep:
					case WorldEventEffectType.BuildingCost:
					{
						if (effect.buildings.Count == 1)
							target = effect.buildings.First().buildingName;
						break;
					}
					case WorldEventEffectType.RecipeProduction:
					{
						if (effect.recipes.Count == 1)
							target = effect.recipes.First().Title;
						break;
					}
				}
			}

			if (target == null)
				return worldEvent.data.eventName;
			
			return $"{worldEvent.data.eventName} ({target})";
		}
		
		public string GetEffectDescriptionFormat(WorldEventEffectType effectType)
		{
			return parentViewModel.GetEffectDescriptionFormat(effectType);
		}
	}
}
