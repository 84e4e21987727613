/*
 * Stands in as an IActorModifiers implementation that applies nothing. Every getter returns the
 * neutral multiplier 1, and the Add methods and ApplyWorldEventEffect discard their input. That
 * lets code that reads modifiers treat this actor like one without modifiers, without any null
 * checks.
 */
using System;

namespace ProjectAutomata
{
	/// <summary>
	/// A dummy modifier that always returns a multiplier of 1 in all cases.
	/// </summary>
	public class DummyActorModifiers : ActorComponent, IActorModifiers
	{
		/// <summary>
		/// An event fired when a world event was applied to this actor modifiers object.
		/// The first parameter is the world-event effect-type, the next two are the region and the actor where the effect was applied
		/// </summary>
		public event Action<WorldEventEffectType, Region, IActor> onEventEffectApplied;
		
		/// <summary>
		/// The value 1 matches what ActorModifiers returns when no delta has been stored, since 1
		/// plus 0 is 1.
		/// </summary>
		public float GetRecipeTimeModifier(Region region, Recipe recipe)
		{
			return 1f;
		}

		public float GetProductionEfficiencyModifier(Building building)
		{
			return 1f;
		}

		public float GetProductPriceModifier(ProductDefinition product, Region region = null)
		{
			return 1f;
		}

		/// <summary>
		/// The delta is discarded, so a later GetProductPriceModifier call still returns 1.
		/// </summary>
		public void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null)
		{
		}

		public float GetUpkeepModifier(Building building)
		{
			return 1f;
		}

		public void AddUpkeepModifier(float modifier, Building prefab, Region region = null)
		{
		}

		public float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null)
		{
			return 1f;
		}

		public void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null)
		{
		}

		public float GetVehicleSpeedModifier(NetworkManager network, Region region = null)
		{
			return 1f;
		}

		public void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null)
		{
		}

		public float GetBuildingCostModifier(Building building, Region region = null)
		{
			return 1f;
		}

		public void AddBuildingCostModifier(float modifier, Building prefab, Region region = null)
		{
		}

		public float GetDemandModifier(ProductDefinition product, Region region = null)
		{
			return 1f;
		}

		public void AddDemandModifier(float modifier, ProductDefinition product, Region region = null)
		{
		}

		/// <summary>
		/// Prices that the state sells at stay unscaled.
		/// </summary>
		public float GetStateSoldProductsPriceModifier()
		{
			return 1f;
		}
		
		public float GetStateBoughtProductsPriceModifier()
		{
			return 1f;
		}
		
		public float GetLoanInterestModifier(SettlementBase settlement)
		{
			return 1f;
		}

		public void AddLoanInterestModifier(float modifier, SettlementBase settlement)
		{
		}
		
		public float GetLoanPaymentModifier(SettlementBase settlement)
		{
			return 1f;
		}

		public void AddLoanPaymentModifier(float modifier, SettlementBase settlement)
		{
		}

		public float GetTerraformingCostModifier(Region region)
		{
			return 1f;
		}

		public void AddTerraformingCostModifier(float modifier, Region region)
		{
		}

		/// <summary>
		/// The effect is ignored, so world events leave every getter here at 1.
		/// </summary>
		public void ApplyWorldEventEffect(WorldEventEffect effect, float modifier)
		{
		}

		public float GetTerrainPollutionCleanupModifier(Region region = null)
		{
			return 1f;
		}

		public float GetPollutionRateModifier(Building prefab, Region region = null)
		{
			return 1f;
		}

		/// <summary>
		/// Research proceeds at the base rate for this actor.
		/// </summary>
		public float GetResearchSpeedModifier()
		{
			return 1f;
		}
	}
}
