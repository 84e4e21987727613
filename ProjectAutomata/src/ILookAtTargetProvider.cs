/*
 * Supplies the tile index to use as a look-at target.
 */
namespace ProjectAutomata
{
	public interface ILookAtTargetProvider
	{
		int GetLookAtTargetTile();
	}
}
