/*
 * Keeps one actor's stat multipliers: production, prices, upkeep, network dispatch cost and speed,
 * building cost, demand, loans, terraforming, pollution and research. World events feed additive
 * deltas in through ApplyWorldEventEffect or the Add methods, which store them in ActorModifier
 * tables or in three plain floats. Most getters turn a summed delta into a multiplier of 1 plus
 * the delta, floored at 0. Building-keyed tables are mostly looked up by the building's prefab, so
 * instances of one prefab share an entry. After each applied effect, onEventEffectApplied reports
 * the effect type and this actor.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Tracks stat-modifiers like recipe time or productivity for IActors.
	/// </summary>
	[SavegameEntityComponent]
	public class ActorModifiers : ActorComponent, IActorModifiers
	{
		/// <summary>
		/// An event fired when a world event was applied to this actor modifiers object.
		/// The first parameter is the world-event effect-type, the next two are the region and the actor where the effect was applied
		/// </summary>
		public event Action<WorldEventEffectType, Region, IActor> onEventEffectApplied;
		
		/// <summary>
		/// Each table sums the deltas for its stat; keys are the object that the stat applies to.
		/// </summary>
		private readonly ActorModifier<Building> _productionEfficiencyModifiers = new ActorModifier<Building>();
		private readonly ActorModifier<Recipe> _perRecipeProductionModifiers = new ActorModifier<Recipe>();
		private readonly ActorModifier<ProductDefinition> _productPriceModifiers = new ActorModifier<ProductDefinition>();
		private readonly ActorModifier<Building> _upkeepModifiers = new ActorModifier<Building>();
		private readonly ActorModifier<NetworkManager> _dispatchCostModifiers = new ActorModifier<NetworkManager>();
		private readonly ActorModifier<NetworkManager> _speedModifiers = new ActorModifier<NetworkManager>();
		private readonly ActorModifier<Building> _buildingCostModifiers = new ActorModifier<Building>();
		private readonly ActorModifier<ProductDefinition> _demandModifiers = new ActorModifier<ProductDefinition>();

		private readonly ActorModifier<SettlementBase> _loanInterestModifiers = new ActorModifier<SettlementBase>();
		private readonly ActorModifier<SettlementBase> _loanPaymentModifiers = new ActorModifier<SettlementBase>();
		
		/// <summary>
		/// This table uses the constant key 0, so it holds a single value per region and one global
		/// value, not one per object.
		/// </summary>
		private readonly ActorModifier<int> _terraformingCostModifiers = new ActorModifier<int>();
		/// <summary>
		/// This table uses the constant key 0f, so it effectively holds one shared cleanup delta.
		/// </summary>
		private readonly ActorModifier<float> _terrainPollutionCleanupModifiers = new ActorModifier<float>();
		private readonly ActorModifier<Building> _pollutionRateModifiers = new ActorModifier<Building>();

		/// <summary>
		/// Deltas with no per-object key, stored as plain sums that start at 0 (a multiplier of 1).
		/// </summary>
		private float _stateSoldProductsPriceModifier = 0;
		private float _stateBoughtProductsPriceModifier = 0;
		private float _researchSpeedModifier = 0;

		public float GetRecipeTimeModifier(Region region, Recipe recipe)
		{
			return GetModifier(_perRecipeProductionModifiers, recipe, region);
		}

		public float GetProductionEfficiencyModifier(Building building)
		{
			// The prefab is resolved first, so placed instances read the entry stored under their
			// prefab.
			building = GetBuildingPrefab(building);
			return GetModifier(_productionEfficiencyModifiers, building, building.region);
		}

		public float GetProductPriceModifier(ProductDefinition product, Region region = null)
		{
			return GetModifier(_productPriceModifiers, product, region);
		}

		public void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null)
		{
			_productPriceModifiers.AddModifier(modifier, product, region);
		}

		public float GetUpkeepModifier(Building building)
		{
			building = GetBuildingPrefab(building);
			return GetModifier(_upkeepModifiers, building, building.region);
		}

		/// <summary>
		/// The prefab is resolved before storing, so that the matching getters, which also resolve
		/// the prefab, find this entry.
		/// </summary>
		public void AddUpkeepModifier(float modifier, Building prefab, Region region = null)
		{
			prefab = GetBuildingPrefab(prefab);
			_upkeepModifiers.AddModifier(modifier, prefab, region);
		}

		public float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null)
		{
			return GetModifier(_dispatchCostModifiers, network, region);
		}

		public void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null)
		{
			_dispatchCostModifiers.AddModifier(modifier, network, region);
		}

		public float GetVehicleSpeedModifier(NetworkManager network, Region region = null)
		{
			return GetModifier(_speedModifiers, network, region);
		}

		public void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null)
		{
			_speedModifiers.AddModifier(modifier, network, region);
		}

		public float GetBuildingCostModifier(Building building, Region region = null)
		{
			building = GetBuildingPrefab(building);
			return GetModifier(_buildingCostModifiers, building, region);
		}

		public void AddBuildingCostModifier(float modifier, Building prefab, Region region = null)
		{
			prefab = GetBuildingPrefab(prefab);
			_buildingCostModifiers.AddModifier(modifier, prefab, region);
		}

		public float GetDemandModifier(ProductDefinition product, Region region = null)
		{
			return GetModifier(_demandModifiers, product, region);
		}

		public void AddDemandModifier(float modifier, ProductDefinition product, Region region = null)
		{
			_demandModifiers.AddModifier(modifier, product, region);
		}

		/// <summary>
		/// Example: a delta of 0.15 gives 1.15, and a delta of -1.2 gives 0 rather than a negative
		/// price factor.
		/// </summary>
		public float GetStateSoldProductsPriceModifier()
		{
			return Mathf.Max(1f + _stateSoldProductsPriceModifier, 0f);
		}

		public float GetStateBoughtProductsPriceModifier()
		{
			return Mathf.Max(1f + _stateBoughtProductsPriceModifier, 0f);
		}

		public float GetResearchSpeedModifier()
		{
			return Mathf.Max(1f + _researchSpeedModifier, 0f);
		}

		public float GetLoanInterestModifier(SettlementBase settlement)
		{
			return GetModifier(_loanInterestModifiers, settlement, null);
		}

		public void AddLoanInterestModifier(float modifier, SettlementBase settlement)
		{
			_loanInterestModifiers.AddModifier(modifier, settlement, null);
		}

		public float GetLoanPaymentModifier(SettlementBase settlement)
		{
			return GetModifier(_loanPaymentModifiers, settlement, null);
		}

		public void AddLoanPaymentModifier(float modifier, SettlementBase settlement)
		{
			_loanPaymentModifiers.AddModifier(modifier, settlement, null);
		}

		public float GetTerraformingCostModifier(Region region)
		{
			return GetModifier(_terraformingCostModifiers, 0, region);
		}

		public void AddTerraformingCostModifier(float modifier, Region region)
		{
			_terraformingCostModifiers.AddModifier(modifier, 0, region);
		}

		public float GetTerrainPollutionCleanupModifier(Region region = null)
		{
			return GetModifier(_terrainPollutionCleanupModifiers, 0f, region);
		}

		public float GetPollutionRateModifier(Building prefab, Region region = null)
		{
			return GetModifier(_pollutionRateModifiers, prefab, region);
		}

		/// <summary>
		/// The result is clamped at 0 so that deltas can't produce a negative multiplier. Example:
		/// deltas of 0.2 and -0.5 sum to -0.3, giving 0.7. A sum of -1.5 gives 0.
		/// </summary>
		private float GetModifier<T>(ActorModifier<T> modifier, T obj, Region region)
		{
			//NOTE: We currently don't support different regional modifiers per actor.
			region = null;
			return Mathf.Max(1f + modifier[obj, region], 0f);
		}

		/// <summary>
		/// The same modifier value is added to every building, recipe or product that the effect
		/// lists, routed by effect type. The notification event fires only when the switch
		/// completes without an early return.
		/// </summary>
		public void ApplyWorldEventEffect(WorldEventEffect effect, float modifier)
		{
			NetworkManager network = null;
			// A network is resolved only when the effect names one. Only the dispatch-cost and
			// network-speed cases need it.
			if(!string.IsNullOrEmpty(effect.network))
			{
				network = World.Networks.GetNetwork(effect.network);
			}

			effect.region = null; // NOTE: Regional effects are currently not implemented
			
			switch(effect.data.type)
			{
			case WorldEventEffectType.BuildingEfficiency:
				foreach(var building in effect.buildings)
				{
					_productionEfficiencyModifiers.AddModifier(modifier, building, effect.region);
				}
				break;
			
			case WorldEventEffectType.RecipeProduction:
				foreach(var recipe in effect.recipes)
				{
					_perRecipeProductionModifiers.AddModifier(modifier, recipe, effect.region);
				}
				break;

			case WorldEventEffectType.ProductPrice:
				foreach(var product in effect.products)
				{
					AddProductPriceModifier(modifier, product, effect.region);
				}
				break;

			case WorldEventEffectType.Upkeep:
				foreach(var building in effect.buildings)
				{
					AddUpkeepModifier(modifier, building, effect.region);
				}
				break;

			case WorldEventEffectType.DispatchCost:
				// An unknown network name logs an error and returns early, so no modifier is
				// stored and onEventEffectApplied is not raised.
				if(network == null)
				{
					Debug.LogError("Can't find network with name " + effect.network);
					return;
				}
				AddVehicleDispatchCostModifier(modifier, network, effect.region);
				break;

			case WorldEventEffectType.NetworkSpeed:
				if(network == null)
				{
					Debug.LogError("Can't find network with name " + effect.network);
					return;
				}
				AddVehicleSpeedModifier(modifier, network, effect.region);
				break;

			case WorldEventEffectType.BuildingCost:
				foreach(var building in effect.buildings)
				{
					AddBuildingCostModifier(modifier, building, effect.region);
				}
				break;

			case WorldEventEffectType.Demand:
				foreach(var product in effect.products)
				{
					AddDemandModifier(modifier, product, effect.region);
				}
				break;

			// These three effects ignore any object lists and add directly to the actor-wide sums.
			case WorldEventEffectType.StateSoldProductsPrice:
				_stateSoldProductsPriceModifier += modifier;
				break;

			case WorldEventEffectType.StateBoughtProductsPrice:
				_stateBoughtProductsPriceModifier += modifier;
				break;

			case WorldEventEffectType.ResearchSpeed:
				_researchSpeedModifier += modifier;
				break;

			case WorldEventEffectType.TerrainPollutionCleanup:
				_terrainPollutionCleanupModifiers.AddModifier(modifier, 0f, effect.region);
				break;

			case WorldEventEffectType.PollutionRate:
				foreach(var building in effect.buildings)
				{
					_pollutionRateModifiers.AddModifier(modifier, building, effect.region);
				}
				break;

			default:
				// An unhandled effect type throws before the event is raised, so any new
				// WorldEventEffectType needs a case here.
				throw new NotImplementedException();
			}
			
			onEventEffectApplied?.Invoke(effect.data.type, effect.region, actor);
		}

		/// <summary>
		/// Returns the building's prefab when it has one, and otherwise the building itself, so
		/// prefab assets map to themselves.
		/// </summary>
		private Building GetBuildingPrefab(Building building)
		{
			if(building.prefab != null)
			{
				return building.prefab;	
			}

			return building;
		}

		/// <summary>
		/// Validator for the Log context-menu item, which enables it only in play mode.
		/// </summary>
		[ContextMenu("Log", true)]
		private bool ValidateLog()
		{
			return Application.isPlaying;
		}

		[ContextMenu("Log")]
		private void Log()
		{
			var str = new StringBuilder();
			str.AppendLine("<color=green>" + actor.actorName + " current Modifiers:</color>");
			
			str.AppendLine("Price Modifiers");
			LogModifiers(str, _productPriceModifiers, product => product.productName);
			
			str.AppendLine("Production Modifiers");
			LogModifiers(str, _productionEfficiencyModifiers, building => building.buildingName);
			LogModifiers(str, _perRecipeProductionModifiers, recipe => recipe.name);

			str.AppendLine("Upkeep Modifiers");
			LogModifiers(str, _upkeepModifiers, building => building.buildingName);

			str.AppendLine("Dispatch Cost Modifiers");
			LogModifiers(str, _dispatchCostModifiers);

			str.AppendLine("Speed Modifiers");
			LogModifiers(str, _speedModifiers);

			str.AppendLine("Demand Modifiers");
			LogModifiers(str, _demandModifiers);

			Debug.Log(str.ToString());
		}

		/// <summary>
		/// Writes one line per entry as a signed whole percentage of the raw delta. If no name
		/// function is given, the object's ToString is used.
		/// </summary>
		private void LogModifiers<T>(StringBuilder str, ActorModifier<T> modifier, Func<T, string> name = null)
		{
			if(name == null)
			{
				name = obj => obj.ToString();
			}

			foreach(var entry in modifier.GetLogEntries())
			{
				// Example: a delta of 0.25 prints "+25%" and -0.1 prints "-10%". A delta below
				// half a percent rounds to 0 and is skipped.
				int roundedModifier = Mathf.RoundToInt(100f * entry.modifier);
				if(roundedModifier == 0)
				{
					continue;
				}
				// Global entries have no region, so they print Guid.Empty in the region slot.
				Guid regionId = Guid.Empty;
				if(entry.region != null)
				{
					regionId = entry.region.id;
				}
				str.AppendFormat("\t{0} {1:+0;-#}% ({2})", name(entry.obj), roundedModifier, regionId);
				str.AppendLine();
			}
			
			str.AppendLine();
		}
	}
}
