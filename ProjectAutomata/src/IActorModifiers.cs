/*
 * Holds an actor's multipliers. Get methods return a factor for recipe time, production
 * efficiency, product prices, upkeep, vehicle dispatch cost and speed, building and terraforming
 * costs, demand, state trade prices, research, loans and pollution. Many of them take an optional
 * region or a settlement as scope. Add methods register a new factor under the same keys.
 * ApplyWorldEventEffect feeds world event effects in with a modifier.
 */
using System;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IActorModifiers : IActorComponent
	{
		/// <summary>
		/// Raised with the effect type, the region and the actor after a world event effect is
		/// applied.
		/// </summary>
		event Action<WorldEventEffectType, Region, IActor> onEventEffectApplied;

		float GetRecipeTimeModifier(Region region, Recipe recipe);

		float GetProductionEfficiencyModifier(Building building);

		float GetProductPriceModifier(ProductDefinition product, Region region = null);

		void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null);

		float GetUpkeepModifier(Building building);

		/// <summary>
		/// Upkeep and building cost factors are added per prefab and region but read per building.
		/// </summary>
		void AddUpkeepModifier(float modifier, Building prefab, Region region = null);

		float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null);

		void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null);

		float GetVehicleSpeedModifier(NetworkManager network, Region region = null);

		void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null);

		float GetBuildingCostModifier(Building building, Region region = null);

		void AddBuildingCostModifier(float modifier, Building prefab, Region region = null);

		float GetDemandModifier(ProductDefinition product, Region region = null);

		void AddDemandModifier(float modifier, ProductDefinition product, Region region = null);

		/// <summary>
		/// State trade prices, research speed, pollution cleanup and rate, recipe time and
		/// efficiency have no Add method here.
		/// </summary>
		float GetStateSoldProductsPriceModifier();

		float GetStateBoughtProductsPriceModifier();

		float GetResearchSpeedModifier();

		float GetLoanInterestModifier(SettlementBase settlement);

		void AddLoanInterestModifier(float modifier, SettlementBase settlement);

		float GetLoanPaymentModifier(SettlementBase settlement);

		void AddLoanPaymentModifier(float modifier, SettlementBase settlement);

		float GetTerraformingCostModifier(Region region);

		void AddTerraformingCostModifier(float modifier, Region region);

		float GetTerrainPollutionCleanupModifier(Region region = null);

		float GetPollutionRateModifier(Building prefab, Region region = null);

		void ApplyWorldEventEffect(WorldEventEffect effect, float modifier);
	}
}
