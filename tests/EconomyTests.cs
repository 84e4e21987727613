using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Money, loans, bankruptcy, market prices and the budget of a company in a running game.</summary>
  public class EconomyTests
  {
    [Fact]
    public void ATownLoanIsPaidMonthlyAfterItsFreeMonthShowsInTheBudgetAndIsRepaidEarly()
    {
      CompanyGame.Start(0);
      try
      {
        HumanPlayer human = Player.humanPlayer;
        var panel = Object.FindObjectOfType<LoansPanelUIViewModel>();
        LoanUIVIewModel starter = Assert.Single(panel.loans);
        Assert.Equal(2000000, starter.loan.amount);
        Assert.Equal(2000000, TestPlayer.Money(human), 0);

        // The player takes the largest loan a town offers, from the loans panel of the headquarters.
        SettlementLoanViewModel offer = TakeATownsLoan(panel);
        float amount = offer.selectedAmount;
        Assert.True(amount > 0);
        TestPlayer.ClickButton(panel, "ConfirmTakeLoan");
        Assert.Equal(2000000 + amount, TestPlayer.Money(human), 0);
        Assert.DoesNotContain(panel.availableSettlementLoans, l => l.settlement == offer.settlement);
        Loan townLoan = human.loans.loans.Single(l => l.grantingActor == offer.settlement);
        Assert.Equal(LoanType.SETTLEMENT, townLoan.type);

        // Market prices come from the products' formulas and are updated after a month from demand, sales and stock
        // (the market formula, twice as steep downwards), with a point of chance where that is unchanged.
        var market = GlobalMarket.instance;
        var changes = new Dictionary<ProductDefinition, double>();
        var previous = new Dictionary<ProductDefinition, float>();
        var current = GameData.instance.GetAssets<ProductDefinition>().ToDictionary(p => p, p => market.GetPricingInfo(p).modifier);
        int updates = 0;
        market.pricesUpdated += () => {
          updates++;
          foreach (ProductDefinition product in current.Keys.ToList())
          {
            previous[product] = current[product];
            current[product] = market.GetPricingInfo(product).modifier;
            changes[product] = market.priceModifierFormula.EvaluateWithArguments(new Dictionary<string, double> {
              { "demand", market.GetProductDemand(product, human) }, { "sold", market.GetSoldAmount(product, market.salesImpactPeriod) },
              { "stored", market.GetStoredAmount(product) } });
          }
        };
        ProductDefinition ore = GameData.instance.GetAsset<ProductDefinition>("IronOre");
        // Ore's price covers the mine's upkeep over a batch: 5 + a day's upkeep (a month's, thirty days) times 10 days.
        Upkeep mineUpkeep = GameData.instance.GetAsset<Building>("IronMine").GetComponent<Upkeep>();
        Assert.Equal(5 + mineUpkeep.GetMonthlyUpkeep(Upkeep.GetMonthlyUpkeepOptions.PURE) / 30 * 10, market.GetPricingInfo(ore).price, 1);

        // Both loans skip their first month; on the first day of the third month each takes its first payment.
        Assert.True(CompanyGame.Until(() => TimeManager.instance.today >= new GameDate(1, 3, 1), 70));
        // The market updates its prices a few products a frame: the month's update ends a frame or so later.
        Assert.True(CompanyGame.Until(() => updates == 2, 1));
        float payments = starter.loan.GetMonthlyPaymentAmount(human) + townLoan.GetMonthlyPaymentAmount(human);
        Assert.Equal(2000000 * 1.05 / 60 + amount * (1 + townLoan.apr) / townLoan.duration, payments, 1);
        Assert.Equal(2000000 + amount - payments, TestPlayer.Money(human), 0);
        Assert.NotEmpty(changes);
        foreach (KeyValuePair<ProductDefinition, double> change in changes)
        {
          ProductPricingInfo info = market.GetPricingInfo(change.Key);
          double points = info.modifier * 100 - (change.Value > 0 ? change.Value : 2 * change.Value);
          bool stable = Mathf.Approximately(previous[change.Key] * 100, (float)(change.Value > 0 ? change.Value : 2 * change.Value));
          Assert.Contains(Mathf.Round((float)points), stable ? new[] { -1f, 0f, 1f } : new[] { 0f });
          float moved = info.modifier - previous[change.Key];
          Assert.Equal(Mathf.Approximately(moved, 0) ? PriceTrend.STABLE : moved > 0 ? PriceTrend.GOING_UP : PriceTrend.GOING_DOWN, info.trend);
          Assert.Equal(info.price * (1 + info.modifier), market.GetFinalPrice(change.Key), 3);
        }
        Assert.Contains(changes.Keys, p => market.GetPricingInfo(p).trend != PriceTrend.STABLE);

        // The money overview and the budget screen add up the bills of the month.
        PlayedGame.RunDays(1);
        var overview = Object.FindObjectOfType<MoneyOverviewUI>();
        Assert.Equal(-payments, overview.monthlyFlow, 0);
        Assert.Equal(-payments, overview.reoccurringCategories.Single(c => c.label == "Loan payments").currentMonth, 0);
        Assert.Equal(0, overview.reoccurringCategories.Single(c => c.label == "Trade").currentMonth);
        List<BudgetVMEntryCollection> shown = Budget<TotalBudgetViewModel>("BudgetTab").GetComponentInChildren<BudgetEntriesViewModel>().entries;
        BudgetViewModelEntry loanPayments = shown.Single(c => c.name == "Expenses").entries.Single(e => e.name == "Loan payments");
        Assert.Equal(payments, loanPayments.aggregatedData, 0);
        Assert.Equal(2000000 + amount, shown.Single(c => c.name == "Income").entries.Sum(e => e.aggregatedData), 0);

        // Repaying early costs what is left of the principal, without interest.
        double before = TestPlayer.Money(human);
        LoanUIVIewModel row = panel.loans.Single(l => l.loan == townLoan);
        Assert.True(row.canAffordRepaying);
        TestPlayer.ClickRow(panel, row, "Repay");
        Assert.Equal(before - amount * (townLoan.duration - 1) / townLoan.duration, TestPlayer.Money(human), 0);
        Assert.DoesNotContain(townLoan, human.loans.loans);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ACompanyThatEndsAMonthInDebtIsOfferedTheBankruptcyLoanUntilItHasNoRoomForALoan()
    {
      CompanyGame.Start(0);
      try
      {
        HumanPlayer human = Player.humanPlayer;
        var bankruptcy = Object.FindObjectOfType<BankruptcyUI>();
        MoneyManager.instance.SetRawBalance(human.money, -1000);

        // At the month's end the bankruptcy screen opens and the game stops.
        Assert.True(CompanyGame.Until(() => FullscreenPanelManager.instance.IsPanelOpen("Bankruptcy"), 35));
        Engine.Step();
        Assert.Equal(0, Time.timeScale);
        Assert.True(bankruptcy.canTakeLoan);
        Assert.False(bankruptcy.gameOver);

        TestPlayer.ClickButton(bankruptcy, "TakeLoan");
        Assert.False(FullscreenPanelManager.instance.IsAnyPanelOpen());
        Assert.Equal(1000000 - 1000, TestPlayer.Money(human), 0);
        Assert.Contains(human.loans.loans, l => l.type == LoanType.BANKRUPTCY && l.grantingActor == State.instance);

        // With the starter, bankruptcy and a town loan the company has all the loans it may have: no loan saves it.
        var loans = Object.FindObjectOfType<LoansPanelUIViewModel>();
        TakeATownsLoan(loans);
        TestPlayer.ClickButton(loans, "ConfirmTakeLoan");
        Assert.Equal(3, human.loans.loans.Count);
        Assert.False(loans.canTakeNewLoan);
        // The loans panel offers no town's loan then (the confirmed loan closed the towns' panel; its button opens it).
        GameObject towns = loans.transform.Find("SettlementLoans").gameObject;
        Assert.True(TestPlayer.Run(60, () => !towns.activeSelf));
        TestPlayer.ClickButton(loans, "ToggleSettlementLoansPanel");
        Assert.True(TestPlayer.Run(60, () => towns.activeSelf));
        Assert.False(TestPlayer.Run(60, () => TestPlayer.Rows<SettlementLoanViewModel>(loans).Any()));
        Assert.False(bankruptcy.canTakeLoan);
        Assert.True(bankruptcy.gameOver);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void APlayerWhoGivesUpOnTheBankruptcyScreenIsOfferedOnlyTheWayBackToTheMenu()
    {
      CompanyGame.Start(0);
      try
      {
        var bankruptcy = Object.FindObjectOfType<BankruptcyUI>();
        GameObject Button(string name) => bankruptcy.transform.Find("Panel/" + name).gameObject;
        MoneyManager.instance.SetRawBalance(Player.humanPlayer.money, -1000);
        Assert.True(CompanyGame.Until(() => FullscreenPanelManager.instance.IsPanelOpen("Bankruptcy"), 35));
        Assert.True(TestPlayer.Run(60, () => Button("TakeLoan").activeSelf && Button("GiveUp").activeSelf && !Button("ReturnToMainMenu").activeSelf));

        // Once the player gives up, the game is over: no loan saves the company, the screen leads only back to the menu.
        TestPlayer.ClickButton(bankruptcy, "GiveUp");
        Assert.True(TestPlayer.Run(60, () => !Button("TakeLoan").activeSelf && !Button("GiveUp").activeSelf && Button("ReturnToMainMenu").activeSelf));
        TestPlayer.ClickButton(bankruptcy, "ReturnToMainMenu");
        Assert.True(TestPlayer.Run(60, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu"));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheBudgetScreenShowsTheEntriesAndTheGraphOfThePeriodThePlayerPicksUntilItIsHidden()
    {
      CompanyGame.Start(0);
      try
      {
        // The starter loan came on the first day, the first loan payments two and three months later.
        PlayedGame.RunDays(100);
        using var errors = new LoggedErrors();
        // The total budget shows the last three months at first: no loan, the payments.
        var budget = Budget<TotalBudgetViewModel>("BudgetTab");
        GameDate today = TimeManager.instance.today;
        BudgetViewModelEntry loan = TestPlayer.Rows<BudgetViewModelEntry>(budget).Single(e => e.name == "Starter loan");
        BudgetViewModelEntry payments = TestPlayer.Rows<BudgetViewModelEntry>(budget).Single(e => e.name == "Loan payments");
        Assert.Equal(0, loan.aggregatedData);
        Assert.True(payments.aggregatedData > 0);
        Assert.Equal(PlayedGame.Expenses("LoanPayments", today.AddDays(-90)), payments.aggregatedData, 0);
        // The graph of money draws a line for each entry with bills in the period, at their days and amounts.
        UIGraph graph = budget.GetComponentsInChildren<UIGraph>().Single(g => g.name == "CurrencyGraph");
        Assert.Equal(today.AddDays(-90).CountDays(), graph.horizontalRange.minValue);
        Assert.True(Drawn(graph, payments));
        Assert.False(Drawn(graph, loan));
        // The pointer on the payments' line marks their entry, and the hint tooltip shows the figure.
        Vector2 point = graph.TransformPoint(payments.historicalData[0]);
        Input.MovePointer(new Vector3(point.x - 5, point.y - 3));
        Engine.Step();
        Assert.True(payments.hovered);
        Assert.Equal(payments.FormatData(payments.historicalData[0].y), SimpleTooltip.instance.Text.text);

        // The period toggle "All": the loan comes in, on the screen and on the graph.
        TestPlayer.ClickRow(budget, TestPlayer.Rows<BudgetTimelineViewModel.TimelineSizeElement>(budget).Single(p => p.title == "All"));
        Assert.Equal(2000000, loan.aggregatedData, 0);
        Assert.True(graph.horizontalRange.minValue < today.AddDays(-90).CountDays());
        Assert.True(Drawn(graph, loan));
        // A click on the loan's row takes its line off the graph.
        TestPlayer.ClickRow(budget, loan);
        Assert.False(Drawn(graph, loan));
        Assert.True(Drawn(graph, payments));

        // Its Hide hides the screen's rows and shows its Show, which brings them back.
        TestPlayer.ClickButton(budget, "Hide");
        Assert.True(TestPlayer.Run(60, () => !TestPlayer.Rows<BudgetViewModelEntry>(budget).Any() && budget.transform.Find("Show").gameObject.activeSelf));
        TestPlayer.ClickButton(budget, "Show");
        Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<BudgetViewModelEntry>(budget).Contains(payments)));
        Assert.Empty(errors);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheTotalBudgetsRowsAddUpToTheCompanysBillsWithItsRefundsDispatchCostsAndPenalties()
    {
      CompanyGame.Start(1);
      try
      {
        // A town's contract that the player wins at auction and does not deliver: its penalty.
        DeliveryContract contract = ContractTests.UntilAContractIsAuctioned();
        ContractTests.WinTheAuction();
        // Wheat sent from a farm to a warehouse in a town: the trip's dispatch cost; the farm demolished: its refund.
        PermitManager.instance.GrantAllPermitsToPlayer();
        Building warehouse = PlayedGame.Place("Warehouse", SettlementManager.instance.settlements.First().region.center);
        Building farm = PlayedGame.Place("WheatFarm", warehouse.tile);
        farm.storage.Put(PlayedGame.Asset<ProductDefinition>("Wheat"), 8);
        PlayedGame.SendTo(farm, warehouse);
        Assert.True(TestPlayer.Until(() => PlayedGame.Expenses("TransportRoutes", GameDate.MIN_DATE) > 0));
        Assert.True(CompanyGame.Until(() => contract.failed, contract.remainingDays + 2));
        TestPlayer.Demolish(farm.tile, 2);

        // The total budget over all months: its rows' net is the net of the company's bills.
        var budget = Budget<TotalBudgetViewModel>("BudgetTab");
        TestPlayer.ClickRow(budget, TestPlayer.Rows<BudgetTimelineViewModel.TimelineSizeElement>(budget).Single(p => p.title == "All"));
        List<BudgetVMEntryCollection> shown = budget.GetComponentInChildren<BudgetEntriesViewModel>().entries;
        double Row(string side, string name) => shown.Single(c => c.name == side).entries.Single(e => e.name == name).aggregatedData;
        IMoneyAgent money = Player.humanPlayer.money;
        Assert.Equal(money.GetIncome(GameDate.MIN_DATE, TimeManager.instance.today) - money.GetExpenses(GameDate.MIN_DATE, TimeManager.instance.today),
          shown.Single(c => c.name == "Income").entries.Sum(e => e.aggregatedData) - shown.Single(c => c.name == "Expenses").entries.Sum(e => e.aggregatedData), 0);
        Assert.True(Row("Income", "Building refunds") > 0);
        Assert.True(Row("Expenses", "Transport routes") > 0);
        Assert.Equal(contract.penalty.money, Row("Expenses", "Contracts"), 0);
      }
      finally
      {
        Engine.Reset();
      }
    }

    /// <summary>
    /// The player opens the towns' loans on the loans panel and clicks the first town's row; the loan it offers, which the
    /// popup then shows, ready to be confirmed.
    /// </summary>
    static SettlementLoanViewModel TakeATownsLoan(LoansPanelUIViewModel panel)
    {
      TestPlayer.ClickButton(panel, "ToggleSettlementLoansPanel");
      Assert.True(TestPlayer.Run(60, () => TestPlayer.Rows<SettlementLoanViewModel>(panel).Any()));
      SettlementLoanViewModel offer = TestPlayer.Rows<SettlementLoanViewModel>(panel)[0];
      TestPlayer.ClickRow(panel, offer);
      Assert.True(TestPlayer.Run(60, () => panel.transform.Find("ConfirmLoan").gameObject.activeSelf));
      return offer;
    }

    /// <summary>
    /// The player opens the budget panel from the toolbar (unless it is open), then clicks the screen's tab; the screen
    /// once its rows show.
    /// </summary>
    internal static T Budget<T>(string tab) where T : BaseBudgetPanelScreen
    {
      if (!Object.FindObjectsOfType<Tab>().Any(t => t.name == tab)) TestPlayer.Toolbar("BudgetPanelButton");
      Engine.Step();
      Object.FindObjectsOfType<Tab>().Single(t => t.name == tab).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
      Assert.True(TestPlayer.Run(60, () => Object.FindObjectOfType<T>() is T screen && TestPlayer.Rows<BudgetViewModelEntry>(screen).Any()));
      return Object.FindObjectOfType<T>();
    }

    /// <summary>Whether the graph draws the entry: a line through its points, between the two at the graph's edges.</summary>
    static bool Drawn(UIGraph graph, BudgetViewModelEntry entry) =>
      entry.historicalData.Count > 0 && graph.GetComponentsInChildren<UIGraphLine>().Any(line => line.positions != null
        && line.positions.Skip(1).Take(entry.historicalData.Count).SequenceEqual(entry.historicalData.Select(graph.TransformPoint)));
  }
}
