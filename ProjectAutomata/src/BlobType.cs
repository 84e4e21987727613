/*
 * Splits terrain blobs into two kinds, land and water.
 */
namespace ProjectAutomata
{
	public enum BlobType
	{
		Land,
		Water
	}
}
