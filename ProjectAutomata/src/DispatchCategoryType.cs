/*
 * Categories used to group dispatches, from those with issues through to gatherers.
 */
namespace ProjectAutomata
{
	public enum DispatchCategoryType
	{
		DispatchesWithIssues,
		Farms,
		Factories,
		Pollution,
		Shops,
		Gatherers
	}
}
