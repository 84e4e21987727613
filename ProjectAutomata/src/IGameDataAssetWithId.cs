/*
 * Game data asset identified by an integer AssetId.
 */
namespace ProjectAutomata
{
	public interface IGameDataAssetWithId
	{
		int AssetId { get; }
	}
}
