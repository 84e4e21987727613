/*
 * Returns an integer distance from the implementing object to a tile index.
 */
namespace ProjectAutomata
{
	public interface IBuildingDistanceEvaluator
	{
		int GetDistanceTo(int tile);
	}
}
