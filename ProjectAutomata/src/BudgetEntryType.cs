/*
 * Kinds of budget line: demand, supply, storage, sales, consumed and produced.
 */
namespace ProjectAutomata
{
	public enum BudgetEntryType
	{
		DEMAND,
		SUPPLY,
		STORAGE,
		SALES,
		CONSUMED,
		PRODUCED
	}
}
