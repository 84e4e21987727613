/*
 * Tracks statistics for one actor: its top produced and sold products, its cashflow trend, the
 * tech tree it has unlocked most in, and the regions whose permits it owns. OnLateWorldBecameReady
 * builds the starting values and subscribes to unlock, permit-change and month-start events, and
 * OnDestroy removes those same subscriptions. At each month start the top lists are rebuilt from a
 * rolling period and the cashflow from the previous month's recurring bills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ActorStatisticsAgent : ActorComponent, IStatisticsAgent, ILateWorldReadyListener
	{
		[FormerlySerializedAs("produtStatisticsRange")]
		public GamePeriod productStatisticsRange;
		public int topProductsAmount;
		public int prosperingThreshold;

		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag[] statisticsTags;

		[SavegameSerialized]
		private List<Product> _topSales = new List<Product>();
		[SavegameSerialized]
		private List<Product> _topProduction = new List<Product>();
		public List<Region> ownedPermits { get; } = new List<Region>();

		/// <summary>
		/// Holds the bill categories of every REOCCURRING money overview category, each listed
		/// once. ComputeCashFlow sums income and expenses over only these categories.
		/// </summary>
		private List<MoneyBillCategory> reoccurringCategories = new List<MoneyBillCategory>();

		/// <summary>
		/// Counts unlocked entries per tech tree. The highest count decides mainTechTree.
		/// </summary>
		private Dictionary<TechTree, int> _techTreeUnlockCount    = new Dictionary<TechTree, int>();
		private Dictionary<ProductDefinition, Product> _producedCache = new Dictionary<ProductDefinition, Product>();
		private Dictionary<ProductDefinition, Product> _soldCache = new Dictionary<ProductDefinition, Product>();

		public ActorCashflow cashflow      { get; private set; }
		public TechTree      mainTechTree  { get; private set; }
		public List<Product> topProduction => _topProduction;
		public List<Product> topSales      => _topSales;

		// Publicly available methods...

		public int CountBuildingsWithTag(BuildingTag tag)
		{
			return actor.buildings.Count(tag);
		}

		// Event handlers registration...

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			reoccurringCategories.AddRange(
				GameData.instance.GetAssetsRO(typeof(MoneyOverviewCategory))
					.Cast<MoneyOverviewCategory>()
					.Where(c => c.type == MoneyOverviewCategory.Type.REOCCURRING)
					.SelectMany(c => c.billCategories)
					.Distinct()
			);
			// Counts are seeded only when the tech tree manager is ready. Otherwise mainTechTree
			// stays unset until the first unlock event.
			if (ManagerBehaviour<TechTreeManager>.instance?.isInitialized ?? false)
			{
				var techTrees = GameData.instance.GetAssetsRO(typeof(TechTree));
				foreach (TechTree tt in techTrees)
				{
					var unlockCount = tt.unlocks.Count(u => actor.techTree.IsUnlocked(u));
					_techTreeUnlockCount[tt] = unlockCount;
				}

				// OrderByDescending is stable, so among trees with equal counts the first one in
				// dictionary order wins.
				mainTechTree = _techTreeUnlockCount.OrderByDescending(kv => kv.Value).First().Key;
			}

			// Seeds the permit list by checking the full permit for every region. Later changes
			// arrive through OnRegionPermitChanged.
			foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
			{
				if (ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, region, ManagerBehaviour<PermitManager>.instance.fullPermit))
					ownedPermits.Add(region);
			}

			actor.techTree.onUnlocked        += OnResearchUnlocked;
			ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent += OnRegionPermitChanged;
			ManagerBehaviour<TimeManager>.instance.onMonthStart  += UpdateCashFlow;
			ManagerBehaviour<TimeManager>.instance.onMonthStart  += UpdateProductStatistics;

			// Computed once here so that cashflow has a value before the first month start.
			UpdateCashFlow(ManagerBehaviour<TimeManager>.instance.today);
		}

		// Methods...
		private void OnDestroy()
		{
			if (actor.techTree != null)
				actor.techTree.onUnlocked -= OnResearchUnlocked;

			if (ManagerBehaviour<PermitManager>.instance != null)
				ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent -= OnRegionPermitChanged;

			if (ManagerBehaviour<TimeManager>.instance != null)
			{
				ManagerBehaviour<TimeManager>.instance.onMonthStart -= UpdateCashFlow;
				ManagerBehaviour<TimeManager>.instance.onMonthStart -= UpdateProductStatistics;
			}
		}

		private void UpdateProductStatistics(GameDate today)
		{
			// The window reaches productStatisticsRange back from today and is clamped so it never
			// starts before GameDate.MIN_DATE.
			var startDate = today - productStatisticsRange;
			startDate = startDate < GameDate.MIN_DATE ? GameDate.MIN_DATE : startDate;

			_producedCache.Clear();
			// Sums produced amounts per product definition over every recipe result of every
			// building, so the same product made by several buildings adds up.
			foreach (RecipeUser builder in actor.buildings.recipeUsers)
			{
				foreach (Recipe recipe in builder.availableRecipes)
				{
					foreach (Product result in recipe.result.entries)
					{
						var producedInRange = builder.GetProducedInRange(result.definition, startDate, today);
						UpdateProductAmount(_producedCache, result.definition, producedInRange);
					}
				}
			}
			topProduction.Clear();
			topProduction.AddRange(_producedCache.Values.OrderByDescending(pq => pq.amount).Take(topProductsAmount));

			_soldCache.Clear();
			// Sales are looked up only for products in the production cache, summed over all
			// settlements for this actor.
			foreach (var pq in _producedCache)
			{
				foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
				{
					var bought = settlement.productStatistics.GetSoldCount(pq.Key, startDate, today, actor);
					UpdateProductAmount(_soldCache, pq.Key, bought);
				}
			}
			topSales.Clear();
			topSales.AddRange(_soldCache.Values.OrderByDescending(pq => pq.amount).Take(topProductsAmount));
		}

		private void UpdateProductAmount(Dictionary<ProductDefinition, Product> dict, ProductDefinition definition, int amount)
		{
			// Zero or negative amounts are dropped, so a product with nothing counted never gets
			// an entry and cannot reach the top lists.
			if (amount > 0)
			{
				if (dict.TryGetValue(definition, out var product))
					product.amount += amount;
				else
					dict.Add(definition, Product.Create(definition, amount));
			}
		}

		private void OnRegionPermitChanged(Region region)
		{
			var ownsPermit = ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, region);
			var hasPermit = ownedPermits.Contains(region);
			// Keeps ownedPermits in step with the permit manager. A region is added once when its
			// permit is gained and removed when the permit is lost; otherwise the list is left
			// unchanged.
			if (hasPermit && !ownsPermit)
				ownedPermits.Remove(region);
			else if (ownsPermit && !hasPermit)
				ownedPermits.Add(region);
		}


		private void OnResearchUnlocked(TechTreeUnlock unlock)
		{
			foreach (var treePlacement in unlock.trees)
			{
				// Each tree the unlock is placed in gains one. A tree seen for the first time
				// starts from zero.
				_techTreeUnlockCount.SetSafe(treePlacement.tree, _techTreeUnlockCount.GetSafe(treePlacement.tree, 0) + 1);
			}

			mainTechTree = _techTreeUnlockCount.OrderByDescending(kv => kv.Value).First().Key;
		}

		private void UpdateCashFlow(GameDate gd)
		{
			cashflow = ComputeCashFlow(gd);
		}

		private ActorCashflow ComputeCashFlow(GameDate today)
		{
			var date1 = today - GamePeriod.month;
			date1 = date1 < GameDate.MIN_DATE ? GameDate.MIN_DATE : date1;
			var date2 = today.AddDays(-1);

			var income  = 0.0;
			var expense = 0.0;

			foreach (var reoc in reoccurringCategories)
			{
				income  += actor.money.GetIncome(date1, date2, reoc);
				expense += actor.money.GetExpenses(date1, date2, reoc);
			}

			var diff    = income - expense;
			var balance = ManagerBehaviour<MoneyManager>.instance.GetBalance(actor.money);

			// Example with prosperingThreshold 500: diff -200 with balance -1000 gives BLEEDING,
			// diff -200 with balance 3000 gives LOSING, diff 800 gives PROSPERING, and diff 300
			// gives GAINING.
			if (diff < 0 && balance < 0)
				return ActorCashflow.BLEEDING;
			if (diff < 0 && balance > 0)
				return ActorCashflow.LOSING;
			if (diff > prosperingThreshold)
				return ActorCashflow.PROSPERING;

			return ActorCashflow.GAINING;
		}
	}
}
