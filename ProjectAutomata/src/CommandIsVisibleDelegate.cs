/*
 * Predicate that tells whether a construction bar command is visible.
 */
namespace ProjectAutomata
{
	public delegate bool CommandIsVisibleDelegate(ConstructionBarCommand command);
}
