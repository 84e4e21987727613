/*
 * Tells whether a build-mode object can be duplicated, demolished or undone.
 */
namespace ProjectAutomata
{
	public interface IBuildModeInfo
	{
		bool CanBeDuplicated();

		bool CanBeDemolished();

		bool CanBeUndone();
	}
}
