/*
 * An actor's money account. Bills are handed in, and affordability is checked either with a
 * negative balance allowed or without. Bills can be listed, and expenses, income and profit
 * summed, over a GameDate range, optionally per category. It has a startingBalance, an
 * infiniteMoney switch and a flag for keeping historical data.
 */
namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IMoneyAgent : IActorComponent
	{
		bool infiniteMoney { get; set; }

		double startingBalance { get; set; }

		bool keepsHistoricalData { get; }

		void HandleBill(MoneyBill bill);

		bool CanPay(double amount);

		bool CanPayWithoutGoingNegative(double amount);

		/// <summary>
		/// Returns bills SORTED by default; preAlloc lets a caller reuse a list.
		/// </summary>
		System.Collections.Generic.List<MoneyBill> GetBills(GameDate fromDate, GameDate toDate, MoneyAgentGetBillsOptions options = MoneyAgentGetBillsOptions.SORTED, System.Collections.Generic.List<MoneyBill> preAlloc = null);

		double GetExpenses(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null);

		double GetIncome(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null);

		double GetProfit(GameDate fromDate, GameDate toDate);

		int GetAgentInstanceID();
	}
}
