/*
 * Once per game, reassigns an AI player's existing buildings so they supply the shops of the
 * regions they stand in, and bars those regions from further selling, building and demolishing.
 * When the world becomes ready and the scenario allows it, a player with initiative first has all
 * its buildings switched off and reset. Then each region's sold products are ranked by price times
 * demand, and, most valuable first, a recursive search assembles chains of the region's producers
 * and recipes that cover each product and its ingredients. Each chain found enables its producers,
 * sets their recipes and adds manual destination slots. Committed units are remembered, so later
 * chains neither overload a producer nor switch its recipe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{

[SavegameEntityComponent]
public class RepurposingAgent : ActorComponent
{
	/// <summary>
	/// One link in a chain: producer runs recipe to deliver product to destination. consumption
	/// holds the full daily rate requested on the call that added the unit, even when other
	/// producers share that need.
	/// </summary>
	public class ProductionUnit
	{
		public RecipeUser producer;

		public Recipe recipe;

		public ProductDefinition product;

		public BuildingLogistics destination;

		public float consumption;
	}

	private readonly struct SoldProduct : IComparable<SoldProduct>
	{
		public readonly IActor seller;

		public readonly ProductDefinition product;

		public readonly Shop shop;

		public SoldProduct(IActor seller, ProductDefinition product, Shop shop)
		{
			this.seller = seller;
			this.product = product;
			this.shop = shop;
		}

		/// <summary>
		/// The ranking key is price times demand, both as this seller sees them at this shop.
		/// </summary>
		private static float GetValue(SoldProduct soldProduct)
		{
			IActor seller = soldProduct.seller;
			ProductDefinition product = soldProduct.product;
			Shop shop = soldProduct.shop;
			return shop.GetPrice(product, seller) * shop.GetDemand(product, seller);
		}

		public int GetDemand()
		{
			return shop.GetDemand(product, seller);
		}

		public int CompareTo(SoldProduct other)
		{
			// Compares other to this, which reverses the order so List.Sort puts the highest value
			// first; a value of 80 sorts before 50.
			return GetValue(other).CompareTo(GetValue(this));
		}
	}

	private struct ProductionUnitProducer
	{
		public RecipeUser producer;

		public Recipe recipe;
	}

	/// <summary>
	/// Saved so that a loaded game does not repurpose again.
	/// </summary>
	[SavegameSerialized]
	private bool _repurposingDoneOnce;

	/// <summary>
	/// Saved with the game. Membership bars selling, building and demolishing in a region through
	/// the Can* checks below.
	/// </summary>
	[SavegameSerialized]
	private List<Region> _repurposedRegions = new List<Region>();

	private AiPlayer aiPlayer => (AiPlayer)actor;

	public bool IsRepurposedRegion(Region region)
	{
		return _repurposedRegions.Contains(region);
	}

	public bool CanSellInRegion(Region region)
	{
		return !IsRepurposedRegion(region);
	}

	public bool CanSellToShop(Shop shop)
	{
		return CanSellInRegion(shop.building.region);
	}

	public bool CanBuildInRegion(Region region)
	{
		return !IsRepurposedRegion(region);
	}

	public bool CanDemolishInRegion(Region region)
	{
		return !IsRepurposedRegion(region);
	}

	public bool CanDemolish(Building building)
	{
		return CanDemolishInRegion(building.region);
	}

	private void RepurposeOwnedRegions()
	{
		Stopwatch stopwatch = Stopwatch.StartNew();
		bool initialSetupDone = false;
		foreach (Region ownedRegion in aiPlayer.ownedRegions)
		{
			if (ShouldRepurposeRegion(ownedRegion))
			{
				// InitialSetup resets every AI building, not only those in this region, so it runs
				// at most once, just before the first region is repurposed.
				if (!initialSetupDone && aiPlayer.hasInitiative)
				{
					InitialSetup();
					initialSetupDone = true;
				}
				RepurposeRegion(ownedRegion);
				// The region is recorded even without initiative. In that case no production is
				// set up, but the restrictions still apply.
				_repurposedRegions.Add(ownedRegion);
			}
		}
		stopwatch.Stop();
		string actorName = aiPlayer.actorName;
		int count = _repurposedRegions.Count;
		double totalSeconds = stopwatch.Elapsed.TotalSeconds;
		Debug.Log($"Player '{actorName}' repurposed {count} regions in {totalSeconds:0.000} seconds");
	}

	private bool ShouldRepurposeRegion(Region region)
	{
		// A region qualifies as soon as one AI building lies in it.
		foreach (Building building in aiPlayer.buildings)
		{
			if (building.region == region)
			{
				return true;
			}
		}
		return false;
	}

	private void RepurposeRegion(Region region)
	{
		if (aiPlayer.hasInitiative)
		{
			SetupProduction(region);
		}
	}

	private void InitialSetup()
	{
		// Iterates a copy of the building collection. Each building is disabled, has its
		// efficiency returned to the initial level, its logistics options cleared and its manual
		// destination slots emptied.
		foreach (Building item in new List<Building>(aiPlayer.buildings))
		{
			item.SetStateFlag(BuildingStateFlags.UserEnabled, value: false);
			BuildingEfficiency component = item.GetComponent<BuildingEfficiency>();
			if (component != null)
			{
				component.SetEfficiencyIndex(component.initialEfficiencyIndex);
			}
			if (item.logistics != null)
			{
				item.logistics.options = LogisticsUserOptions.NONE;
			}
			if (item.manualDestinations != null)
			{
				item.manualDestinations.ClearAllSlots();
			}
		}
	}

	private void SetupProduction(Region region)
	{
		List<SoldProduct> soldProducts = GetSoldProducts(region);
		List<ProductionUnit> productionChain = new List<ProductionUnit>();
		List<RecipeUser> availableProducers = GetAvailableProducers(region);
		List<ProductionUnit> allProductionUnits = new List<ProductionUnit>();
		int consumeProductsInterval = region.settlement.config.growth.consumeProductsInterval;
		foreach (SoldProduct item in soldProducts)
		{
			// Cleared for each product, because a failed search can leave partial units that must
			// not carry over to the next product.
			productionChain.Clear();
			// The need is a daily rate: a demand of 30 over an interval of 10 gives 3, matched
			// against amount/gameDays rates.
			if (TryGetProductionChain(item.shop.logistics, item.product, (float)item.GetDemand() / (float)consumeProductsInterval, availableProducers, allProductionUnits, productionChain))
			{
				SetupProductionUnit(productionChain);
				// Committed units are passed to later searches, so CanAddProducerToChain sees the
				// load already placed on each producer.
				allProductionUnits.AddRange(productionChain);
			}
		}
	}

	private List<SoldProduct> GetSoldProducts(Region region)
	{
		List<SoldProduct> soldProducts = new List<SoldProduct>();
		foreach (Shop shop in region.settlement.buildings.shops)
		{
			foreach (ProductDefinition item in shop.sold)
			{
				soldProducts.Add(new SoldProduct(aiPlayer, item, shop));
			}
		}
		soldProducts.Sort();
		return soldProducts;
	}

	private List<RecipeUser> GetAvailableProducers(Region region)
	{
		List<RecipeUser> producers = new List<RecipeUser>();
		foreach (RecipeUser recipeUser in aiPlayer.buildings.recipeUsers)
		{
			if (recipeUser.building.region == region)
			{
				producers.Add(recipeUser);
			}
		}
		return producers;
	}

	private bool TryGetProductionChain(BuildingLogistics destination, ProductDefinition product, float need, List<RecipeUser> availableProducers, List<ProductionUnit> allProductionUnits, List<ProductionUnit> productionChain)
	{
		float production = 0f;
		List<ProductionUnit> existingUnits = new List<ProductionUnit>();
		foreach (RecipeUser availableProducer in availableProducers)
		{
			foreach (Recipe availableRecipe in availableProducer.availableRecipes)
			{
				existingUnits.Clear();
				// Rebuilt for every recipe, because productionChain grows as producers are
				// accepted, and the capacity check must see both earlier products' units and this
				// chain's.
				existingUnits.AddRange(allProductionUnits);
				existingUnits.AddRange(productionChain);
				// Skipped when the building owns no modules, the recipe lacks the product, the
				// producer already runs another recipe or is near capacity, or an ingredient
				// cannot be sourced.
				if (IsModuleOwnerWithNoModules(availableProducer) || !availableRecipe.result.Contains(product) || !CanAddProducerToChain(availableProducer, availableRecipe, product, existingUnits) || !TryGetProductionChain(availableProducer, availableRecipe, destination, product, need, availableProducers, allProductionUnits, out var producerChain))
				{
					continue;
				}
				productionChain.AddRange(producerChain);
				Product entry = availableRecipe.result.GetEntry(product);
				// Daily output, scaled by module count.
				production += AccountForModules(availableProducer, entry.amount / availableRecipe.gameDays);
				// Falling short breaks out of this producer's recipes and moves on, so a producer
				// adds at most one recipe per call. Example: with a need of 3, producer A yields 2
				// and producer B yields 2, so the total of 4 returns true.
				if (!(production >= need))
				{
					break;
				}
				return true;
			}
		}
		// Partial coverage still counts as success as long as some producer joined.
		return production > 0f;
	}

	private bool IsModuleOwnerWithNoModules(RecipeUser recipeUser)
	{
		ModuleOwner moduleOwner = recipeUser.building.moduleOwner;
		// A module owner without modules would yield zero after AccountForModules.
		return moduleOwner != null && !(moduleOwner.moduleCount > 0);
	}

	private float AccountForModules(RecipeUser producer, float value)
	{
		ModuleOwner moduleOwner = producer.building.moduleOwner;
		if (moduleOwner != null)
		{
			// Module owners produce and consume per module, so 3 modules triple the rate.
			value *= moduleOwner.moduleCount;
		}
		return value;
	}

	private bool TryGetProductionChain(RecipeUser producer, Recipe recipe, BuildingLogistics destination, ProductDefinition product, float need, List<RecipeUser> availableProducers, List<ProductionUnit> allProductionUnits, out List<ProductionUnit> productionChain)
	{
		productionChain = new List<ProductionUnit>();
		ProductionUnit item = new ProductionUnit
		{
			producer = producer,
			recipe = recipe,
			destination = destination,
			product = product,
			consumption = need
		};
		productionChain.Add(item);
		foreach (Product ingredient in recipe.ingredients)
		{
			ProductDefinition definition = ingredient.definition;
			// The ingredient's daily rate is scaled by modules, and this producer's own logistics
			// become the destination for the ingredient chain.
			float value = AccountForModules(producer, ingredient.amount / recipe.gameDays);
			if (!TryGetProductionChain(producer.logistics, definition, value, availableProducers, allProductionUnits, productionChain))
			{
				// One unsourced ingredient discards this producer's entire chain.
				return false;
			}
		}
		return true;
	}

	private bool CanAddProducerToChain(RecipeUser producer, Recipe recipe, ProductDefinition product, List<ProductionUnit> productionChain)
	{
		float consumption = 0f;
		foreach (ProductionUnit item in productionChain)
		{
			RecipeUser unitProducer = item.producer;
			if (unitProducer == producer)
			{
				// A producer runs only one recipe, so a unit with a different recipe rules it out.
				if (item.recipe != recipe)
				{
					return false;
				}
				consumption += AccountForModules(unitProducer, item.consumption);
			}
		}
		Product entry = recipe.result.GetEntry(product);
		float production = AccountForModules(producer, entry.amount / recipe.gameDays);
		// Accepts when output exceeds 90% of committed consumption. Output 2 passes against 2
		// committed (2 > 1.8) and fails against 3 (2.7); with nothing committed, any positive
		// output passes.
		return production > 0.9f * consumption;
	}

	private void SetupProductionUnit(List<ProductionUnit> productionChain)
	{
		foreach (ProductionUnit item in productionChain)
		{
			RecipeUser producer = item.producer;
			producer.building.SetStateFlag(BuildingStateFlags.UserEnabled, value: true);
			ModuleOwner moduleOwner = producer.building.moduleOwner;
			if (moduleOwner != null)
			{
				foreach (Module module in moduleOwner.modules)
				{
					module.building.SetStateFlag(BuildingStateFlags.UserEnabled, value: true);
				}
			}
			producer.currentRecipe = item.recipe;
			// A producer used by several units gets one slot for each unit.
			ManualDestinationSlot slot = producer.building.manualDestinations.GetOrAddSlotWithoutDestination();
			slot.product = item.product;
			slot.destination = item.destination;
			string actorName = producer.building.buildingOwner.actorName;
			string buildingName = producer.buildingName;
			string productName = item.product.productName;
			string userName = item.destination.userName;
			Debug.Log("'" + actorName + "' - '" + buildingName + "' producing '" + productName + "' to send it to '" + userName + "'");
		}
	}

	public override void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		base.OnWorldBecameReady(isLoadedFromSavegame);
		// The saved flag limits this to one run per game, including across loads.
		if (ManagerBehaviour<ScenarioManager>.instance.CanAiRepurposeBuildings() && !_repurposingDoneOnce)
		{
			RepurposeOwnedRegions();
			_repurposingDoneOnce = true;
		}
	}
}

}
