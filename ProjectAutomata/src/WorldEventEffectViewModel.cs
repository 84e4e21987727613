/*
 * Turns one world event effect into display text. A localized format string for the effect type is
 * fetched from the manager view model and filled with the affected targets and the modifier. It
 * works with a live effect instance or, when that instance is null, with effect data alone;
 * targets then come from the data's filters and the modifier from the data. An effect with several
 * targets produces one formatted line per product, building, tag or recipe.
 */
using System.Text;

namespace ProjectAutomata
{
	public class WorldEventEffectViewModel
	{
		public WorldEventEffectViewModel(WorldEventEffect effect, WorldEventEffectData effectData, WorldEventDataBase eventData, GenericWorldEventViewModel parentViewModel, WorldEventManagerViewModel parentEventManagerViewModel)
		{
			this.effect = effect;
			this.effectData = effectData;
			this.eventData = eventData;
			this.parentViewModel = parentViewModel;
			this.parentEventManagerViewModel = parentEventManagerViewModel;
		}
		public WorldEventEffect effect { get; set; }
		public WorldEventEffectData effectData { get; set; }
		public WorldEventDataBase eventData { get; set; }
		public GenericWorldEventViewModel parentViewModel { get; set; }
		public WorldEventManagerViewModel parentEventManagerViewModel { get; set; }
		
		private string _description;
		public string description
		{
			get
			{
				// The text is built once and cached, but an empty result does not count as cached
				// and is rebuilt on the next read.
				if (string.IsNullOrEmpty(_description)) 
					_description = GetDescription();
				return _description;
			}
		}

		private string GetDescriptionFormat(WorldEventEffectType effectType)
		{
			return parentEventManagerViewModel.GetEffectDescriptionFormat(effectType);
		}

		protected string GetDescription()
		{
			var sb = new StringBuilder();
			var format = GetDescriptionFormat(effectData.type);
			var allBuildingsString = parentEventManagerViewModel.uiLocalizedText.allBuildings;

			// Effect types not listed in this switch append nothing, which leaves the description
			// empty.
			switch (effectData.type)
			{
				case WorldEventEffectType.ProductPrice:
				case WorldEventEffectType.Demand:
					GetDescriptionForProductEffect(format, allBuildingsString, sb);
					break;
                case WorldEventEffectType.DispatchCost:
                case WorldEventEffectType.PermitCost:
                case WorldEventEffectType.LoanIntereset:
                case WorldEventEffectType.StateSoldProductsPrice:
                case WorldEventEffectType.StateBoughtProductsPrice:
				case WorldEventEffectType.ResearchSpeed:
				case WorldEventEffectType.Pollution:
				case WorldEventEffectType.TerrainPollutionCleanup:
				case WorldEventEffectType.PollutionRate:
					// These types pass only the modifier as {0}.
					sb.AppendFormat(format, GetEffectModifier());
                    break;
				case WorldEventEffectType.Population:
					// With no effect or no region, the region placeholder is filled with an empty
					// string.
					var region = "";
					if(effect?.region)
						region = effect.region.regionName;
					sb.AppendFormat(format, region, GetEffectModifier());
					break;
				case WorldEventEffectType.NetworkSpeed:
					// {0} is the network from the data's filter and {1} is the modifier.
					sb.AppendFormat(format, effectData.networkFilter.network, GetEffectModifier());
					break;
				case WorldEventEffectType.BuildingEfficiency:
				case WorldEventEffectType.Upkeep:
				case WorldEventEffectType.BuildingCost:
					GetDescriptionForBuildingEffect(format, allBuildingsString, sb);
					break;
				case WorldEventEffectType.RecipeProduction:
					GetDescriptionForRecipeProductionEffect(format, sb);
					break;
				case WorldEventEffectType.Fine:
				{
					var amount = Player.activeActor.worldEvents.GetFineOrGrantMoneyAmountAfterModifier(effectData);
					// Spreads the fine over its duration as a 30-day amount: 600 over 60 days
					// gives 600 / 60 * 30 = 300.
					var monthlyAmount = amount / GetDuration(parentViewModel?.worldEvent, eventData) * 30.0F;
					sb.AppendFormat(format, Currency.ToString(amount), Currency.ToString(monthlyAmount));
					break;
				}
				case WorldEventEffectType.Grant:
				{
					var amount = Player.activeActor.worldEvents.GetFineOrGrantMoneyAmountAfterModifier(effectData);
					sb.AppendFormat(format, Currency.ToString(amount));
					break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Uses the live event's duration when there is one. With no event and no effect instance,
		/// it falls back to the data: the difficulty-dependent maximum for static events, or
		/// durationInDays for dynamic events. Any other case gives 0.
		/// </summary>
		private int GetDuration(WorldEventBase worldEvent, WorldEventDataBase effectDataBase)
		{
			if (worldEvent != null)
			{
				return worldEvent.duration;
			}
			else if (effect == null)
			{
				if (effectDataBase is StaticWorldEventData data)
				{
					return data.GetDifficulty(ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty).durationMax;
				}

				if (effectDataBase is DynamicWorldEventData dynamicData)
				{
					return dynamicData.durationInDays;
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Both helpers prefer the live effect's values and fall back to the data passed to the
		/// constructor.
		/// </summary>
		private float GetEffectModifier() => effect?.modifier ?? effectData.modifier;
		private WorldEventEffectData GetEffectData() => effect?.data ?? effectData;

		private void GetDescriptionForProductEffect(string format, string allBuildingsString, StringBuilder str)
		{
			// A live effect bound to exactly one product is named directly and the method returns.
			// Otherwise every filter entry gets its own formatted line.
			if (effect != null && effect.products.Count == 1)
			{
				str.AppendFormat(format, effect.products[0].productName, GetEffectModifier());
				return;
			}

			var filter = GetEffectData().productFilter;

			for (var i = 0; i < filter.fromProducts.Length; i++)
			{
				str.AppendFormat(format, filter.fromProducts[i].productName, GetEffectModifier());
				// A newline follows each product except the last one, unless tag lines come next.
				if (i < filter.fromProducts.Length - 1 || filter.fromTags.Length != 0)
					str.AppendLine();
			}
			
			for (var i = 0; i < filter.fromTags.Length; i++)
			{
				var tagName = parentEventManagerViewModel.GetTagName(filter.fromTags[i]);
				str.AppendFormat(format, tagName, GetEffectModifier());
				if (i < filter.fromTags.Length - 1)
					str.AppendLine();
			}
			
			for (var i = 0; i < filter.producers.Length; i++)
			{
				str.AppendFormat(format, filter.producers[i].buildingName + " " + parentEventManagerViewModel.uiLocalizedText.allBuildings, GetEffectModifier());
				if (i < filter.producers.Length - 1 || filter.fromTags.Length != 0)
					str.AppendLine();
			}
			
			// The building filter's lines are appended after the product lines, in the same
			// builder.
			GetDescriptionForBuildingEffect(format, allBuildingsString, str);
		}
		
		private void GetDescriptionForBuildingEffect(string format, string allBuildingsString, StringBuilder str)
		{
			if (effect != null && effect.buildings.Count == 1)
			{
				str.AppendFormat(format, effect.buildings[0].buildingName, GetEffectModifier());
				return;
			}
			
			var filter = GetEffectData().buildingFilter;

			// A filter covering all buildings writes one line with the all-buildings text and
			// nothing else.
			if (filter.fromAll)
			{
				str.AppendFormat(format, allBuildingsString, GetEffectModifier());
				return;
			}

			for (var i = 0; i < filter.fromBuildings.Length; i++)
			{
				str.AppendFormat(format, filter.fromBuildings[i].buildingName, GetEffectModifier());
				if (i < filter.fromBuildings.Length - 1 || filter.fromTags.Length != 0)
					str.AppendLine();
			}
			
			for (var i = 0; i < filter.fromTags.Length; i++)
			{
				var tagName = parentEventManagerViewModel.GetTagName(filter.fromTags[i]);
				str.AppendFormat(format, tagName, GetEffectModifier());
				if (i < filter.fromTags.Length - 1)
					str.AppendLine();
			}
		}

		private void GetDescriptionForRecipeProductionEffect(string format, StringBuilder str)
		{
			if (effect != null && effect.recipes.Count == 1)
			{
				str.AppendFormat(format, effect.recipes[0].Title, GetEffectModifier());
				return;
			}
			
			var filter = GetEffectData().recipeFilter;

			// Recipes, result products and result product tags are listed in that order. Newlines
			// are added only between entries of the same group.
			for (var i = 0; i < filter.fromRecipes.Length; i++)
			{
				str.AppendFormat(format, filter.fromRecipes[i].Title, GetEffectModifier());
				if (i < filter.fromRecipes.Length - 1)
					str.AppendLine();
			}

			for (var i = 0; i < filter.resultProducts.Length; i++)
			{
				str.AppendFormat(format, filter.resultProducts[i].productName, GetEffectModifier());
				if (i < filter.resultProducts.Length - 1)
					str.AppendLine();
			} 
			
			for (var i = 0; i < filter.resultProductsTags.Length; i++)
			{
				var tagName = parentEventManagerViewModel.GetTagName(filter.resultProductsTags[i]);
				str.AppendFormat(format, tagName, GetEffectModifier());
				if (i < filter.resultProductsTags.Length - 1)
					str.AppendLine();
			}
		}
		
		private void GetDescriptionForVehicleEffect(string format, StringBuilder str)
		{
			// Uses the same single-target shortcut and per-entry lines as the other helpers, but
			// with vehicle names.
			if (effect != null && effect.vehicles.Count == 1)
			{
				str.AppendFormat(format, effect.vehicles[0].vehicleName, GetEffectModifier());
				return;
			}
			
			var filter = GetEffectData().vehicleFilter;

			for (var i = 0; i < filter.fromVehicles.Length; i++)
			{
				str.AppendFormat(format, filter.fromVehicles[i].vehicleName, GetEffectModifier());
				if (i < filter.fromVehicles.Length - 1)
					str.AppendLine();
			}
		}
	}
}
