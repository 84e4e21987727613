/*
 * Computes the money overview figures for one player. These are balance, this month's and last
 * month's profit, estimated shop sales, and income minus expenses per category in one-time and
 * recurring groups with totals. Awake builds one view model per category asset, sorted by uiOrder.
 * The world-ready callback then selects the human player and lets updates start. After that,
 * Update recomputes everything at most once per uiUpdateInterval, and GetColor colors each amount
 * by its sign.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.DataBindings;

namespace ProjectAutomata
{
    public class MoneyOverviewUI : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Filled in Awake from category assets of type ONE_TIME.
        /// </summary>
        public List<MoneyOverviewCategoryViewModel> oneTimeCategories = new List<MoneyOverviewCategoryViewModel>();
        /// <summary>
        /// Total row with no model. Its amounts are the sums over oneTimeCategories written by
        /// UpdateCategories.
        /// </summary>
        public MoneyOverviewCategoryViewModel oneTimeTotal = new MoneyOverviewCategoryViewModel();

        public List<MoneyOverviewCategoryViewModel> reoccurringCategories = new List<MoneyOverviewCategoryViewModel>();
        public MoneyOverviewCategoryViewModel reoccurringTotal = new MoneyOverviewCategoryViewModel();

        // Theme
        public string themeZeroColorKey;

        /// <summary>
        /// Measured in seconds of unscaled time, so the panel keeps refreshing while game time is
        /// paused.
        /// </summary>
        public float uiUpdateInterval = 0.1f;
        private float _lastUpdateTime;

        /// <summary>
        /// Not serialized, so the panel starts closed.
        /// </summary>
        [System.NonSerialized]
        public bool panelOpen;

        public bool estimatedSalesPositive => estimatedSales > 0;

        public bool monthlyFlowPositive => monthlyFlow > 0;

        public bool monthlyFlowNegative => monthlyFlow < 0;

        public bool monthlyFlowZero => monthlyFlow == 0;

        public bool reoccuringLastMonthPositive => reoccurringTotal.lastMonth > 0;

        public bool reoccuringLastMonthNegative => reoccurringTotal.lastMonth < 0;

        public bool reoccuringLastMonthZero => reoccurringTotal.lastMonthIsZero;

        public string reoccuringLastMonthString => Currency.ToString(reoccurringTotal.lastMonth, CurrencyFormat.AUTO);

        /// <summary>
        /// Runtime values that Update rewrites, so values set in the inspector are overwritten.
        /// </summary>
        [Header("RUNTIME")]
        public double balance;

        public double monthlyFlow;

        public double estimatedSales;

        /// <summary>
        /// Chosen by GetColor. Awake can replace zeroColor from the theme.
        /// </summary>
        public Color positiveColor;
        public Color zeroColor;
        public Color negativeColor;

        public Color monthlyFlowColor;

        public double lastMonthMonthlyFlow;

        public Color lastMonthMonthlyFlowColor;

        public string balanceString => Currency.ToString(balance, CurrencyFormat.AUTO);

        public string monthlyFlowString => Currency.ToString(monthlyFlow, CurrencyFormat.AUTO);

        public string estimatedSalesString => Currency.ToString(estimatedSales, CurrencyFormat.AUTO);

        public string lastMonthMonthlyFlowString => Currency.ToString(lastMonthMonthlyFlow, CurrencyFormat.AUTO);

		private UIColorVariationProvider  zeroColorProvider;
		private bool _worldReady;
		/// <summary>
		/// Set by SetPlayer. The agent is the source for every money query in Update.
		/// </summary>
		private Player _player;
		private IMoneyAgent _moneyAgent;

        public void ToggleOverviewPanel()
        {
            panelOpen = !panelOpen;
        }

        public Color GetColor(double amount)
        {
            // Zero is tested after casting to float. Any other amount takes the positive or
            // negative color by its sign.
            if (Mathf.Approximately((float)amount, 0))
                return zeroColor;
            if (amount > 0)
                return positiveColor;

            return negativeColor;
        }

        void Awake()
        {
            // The theme must be available in Awake. With no provider for the key, the inspector
            // zeroColor stays.
            zeroColorProvider = ManagerBehaviour<ThemeManager>.instance.theme.GetUIColorProvider(themeZeroColorKey);

            if (zeroColorProvider != null)
                zeroColor = zeroColorProvider.GetVariation(0).normal;

            var models = GameData.instance.GetAssetsRO(typeof(MoneyOverviewCategory));
            foreach(MoneyOverviewCategory model in models)
            {
                // ONE_TIME assets go to oneTimeCategories, and every other type goes to
                // reoccurringCategories, so each asset lands in exactly one group.
                var categories = model.type == MoneyOverviewCategory.Type.ONE_TIME ? oneTimeCategories : reoccurringCategories;
                var newCategory = new MoneyOverviewCategoryViewModel { model = model};
                categories.Add(newCategory);
            }

            SortViewModels(oneTimeCategories);
            SortViewModels(reoccurringCategories);
        }

		public void SetPlayer(Player player)
		{
			_player = player;
			// Replaces the agent Update uses; the player switcher calls this to show another
			// player.
			_moneyAgent = player.Get<IMoneyAgent>();
		}

		private void SortViewModels(List<MoneyOverviewCategoryViewModel> categories)
        {
            // Sorts ascending by uiOrder, so orders 5, 1, 3 become 1, 3, 5 with index 0, 1, 2.
            // List.Sort is unstable, so rows with equal orders may come out in either order.
            categories.Sort((x, y) => x.uiOrder - y.uiOrder);

            for(int i = 0; i < categories.Count; i++)
                categories[i].index = i;
        }

        void Update()
        {
            // Nothing is computed until OnWorldBecameReady has selected a player.
            if (!_worldReady) return;

            // With an interval of 0.1, frames at 0.00, 0.05 and 0.12 seconds refresh only at 0.00
            // and 0.12.
            if (Time.unscaledTime - _lastUpdateTime < uiUpdateInterval) return;
            _lastUpdateTime = Time.unscaledTime;

			// Skips the refresh and keeps the previous figures when the money manager does not
			// have this agent.
			if (!ManagerBehaviour<MoneyManager>.instance.HasAgent(_moneyAgent))
			{
				return;
			}

            var currentYear = ManagerBehaviour<TimeManager>.instance.today.Year;
            var currentMonth = ManagerBehaviour<TimeManager>.instance.today.Month;

			GameDate currentMonthFrom = new GameDate(currentYear, currentMonth, 1); //First day of the month
			// The current-month range runs from day 1 to day 30 of today's month.
			GameDate currentMonthTo = new GameDate(currentYear, currentMonth, 30);

			balance = ManagerBehaviour<MoneyManager>.instance.GetBalance(_moneyAgent);

			monthlyFlow = _moneyAgent.GetProfit(currentMonthFrom, currentMonthTo);
            monthlyFlowColor = GetColor(monthlyFlow);

            // Summed over every settlement on each refresh.
            estimatedSales = ComputeEstimatedSales();

			bool thisIsFirstGameDayInMonth = currentMonthFrom.CountDays() > 30;
			
			// When the flag is set, last month runs from day 1 of the previous month to the day
			// before this month's first. Otherwise both ranges equal the current month.
			GameDate lastMonthFrom = thisIsFirstGameDayInMonth ? currentMonthFrom.AddMonths(-1) : currentMonthFrom;
			GameDate lastMonthTo = thisIsFirstGameDayInMonth ?  currentMonthFrom.AddDays(-1) : currentMonthTo;

			lastMonthMonthlyFlow = _moneyAgent.GetProfit(lastMonthFrom, lastMonthTo);
            lastMonthMonthlyFlowColor = GetColor(lastMonthMonthlyFlow);

			// Group totals are rebuilt from zero each refresh, so they equal the sum of their
			// rows.
			UpdateCategories(oneTimeCategories, oneTimeTotal, currentMonthFrom, currentMonthTo, lastMonthFrom, lastMonthTo);
			UpdateCategories(reoccurringCategories, reoccurringTotal, currentMonthFrom, currentMonthTo, lastMonthFrom, lastMonthTo);

            // Totals are colored here because UpdateCategories colors only the individual rows.
            oneTimeTotal.currentMonthColor = GetColor(oneTimeTotal.currentMonth);
            oneTimeTotal.lastMonthColor = GetColor(oneTimeTotal.lastMonth);
            reoccurringTotal.currentMonthColor = GetColor(reoccurringTotal.currentMonth);
            reoccurringTotal.lastMonthColor = GetColor(reoccurringTotal.lastMonth);
        }

		private void UpdateCategories(List<MoneyOverviewCategoryViewModel> categories, MoneyOverviewCategoryViewModel total, GameDate currentMonthFrom, GameDate currentMonthTo, GameDate lastMonthFrom, GameDate lastMonthTo)
        {
            // Reset first so the sums do not build up across refreshes.
            total.currentMonth = 0;
            total.lastMonth = 0;

            foreach(var cat in categories)
            {
                UpdateCategory(cat, currentMonthFrom, currentMonthTo, lastMonthFrom, lastMonthTo);

                total.currentMonth += cat.currentMonth;
                total.lastMonth += cat.lastMonth;
            }
        }

		/// <summary>
		/// A row's amount is income minus expenses over all its bill categories. For example,
		/// income 500 with expenses 200, plus income 0 with expenses 50, gives 250.
		/// </summary>
		private void UpdateCategory(MoneyOverviewCategoryViewModel category, GameDate currentMonthFrom, GameDate currentMonthTo, GameDate lastMonthFrom, GameDate lastMonthTo)
        {
            category.currentMonth = 0;
            category.lastMonth = 0;

            // Every row uses the selected player's agent.
            var agent = this._moneyAgent;
            
            foreach(var billCat in category.billCategories)
            {
                // Current
                var incomeCurrent = agent.GetIncome(currentMonthFrom, currentMonthTo, billCat);
                var expensesCurrent = agent.GetExpenses(currentMonthFrom, currentMonthTo, billCat);
                category.currentMonth += (incomeCurrent - expensesCurrent);

                // Last month
                var incomeLast = agent.GetIncome(lastMonthFrom, lastMonthTo, billCat);
                var expensesLast = agent.GetExpenses(lastMonthFrom, lastMonthTo, billCat);
                category.lastMonth += (incomeLast - expensesLast);
            }

            category.currentMonthColor = GetColor(category.currentMonth);
            category.lastMonthColor = GetColor(category.lastMonth);
        }

        /// <summary>
        /// For each product a shop sells, the units counted are the smaller of what this player
        /// delivered and the demand, times this player's price. For example, 12 delivered, demand 8
        /// and price 5 add 40.
        /// </summary>
        private double ComputeEstimatedSales()
        {
            double res = 0;

            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                foreach (var shop in settlement.buildings.shops)
                {
                    foreach (var product in shop.sold)
                    {
                        // Note: When a Shop sells more than it can play we need to min with demand here
						var demand = shop.GetDemand(product, _player);
						var delivered = shop.GetDeliveredByActorCount(product, _player);
						var unitsSold = Mathf.Min(delivered, demand);
  
                        res += shop.GetPrice(product, _player) * unitsSold;
                    }
                }
            }
			
            return res;
        }
		
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Starts with the human player; the switcher can change it later through SetPlayer.
			SetPlayer(Player.humanPlayer);
			_worldReady = true;
		}
	}
}
