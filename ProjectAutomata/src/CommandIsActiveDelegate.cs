/*
 * Predicate that tells whether a construction bar command is active.
 */
namespace ProjectAutomata
{
	public delegate bool CommandIsActiveDelegate(ConstructionBarCommand command);
}
