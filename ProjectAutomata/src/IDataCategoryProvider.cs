/*
 * Gives an override data category for a game data object; it is contravariant in T.
 */
namespace ProjectAutomata
{
	public interface IDataCategoryProvider<in T> where T : IGameDataObject
	{
		DataCategory GetOverrideCategory(T obj);
	}
}
