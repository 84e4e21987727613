/*
 * Describes an area of effect through its priority, radius and whether it is enabled.
 */
namespace ProjectAutomata
{
	public interface IAreaOfEffectProvider
	{
		int aoePriority { get; }

		float aoeRadius { get; }

		bool isEnabled { get; }
	}
}
