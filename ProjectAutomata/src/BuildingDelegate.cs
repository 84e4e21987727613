/*
 * Callback type that takes one Building and returns nothing.
 */
namespace ProjectAutomata
{
	public delegate void BuildingDelegate(Building building);
}
