/*
 * Culling data for an object: its radius and a cull index.
 */
namespace ProjectAutomata
{
	public interface ICullObject
	{
		float radius { get; }

		int cullIndex { get; }
	}
}
