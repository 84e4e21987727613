/*
 * Fog quality levels: none, low and high.
 */
namespace ProjectAutomata
{
	public enum FogQuality
	{
		None,
		Low,
		High
	}
}
