/*
 * Kinds of loan: starter, settlement, bankruptcy and fine.
 */
namespace ProjectAutomata
{
	public enum LoanType
	{
		STARTER,
		SETTLEMENT,
		BANKRUPTCY,
		FINE,
	}
}
