/*
 * Logic behind a construction bar command: run it, and report whether it is enabled, active or
 * visible.
 */
namespace ProjectAutomata
{
	public interface IConstructionBarCommandLogic
	{
		void Execute(ConstructionBarCommand command, bool fromHotkey);

		bool IsEnabled(ConstructionBarCommand command);

		bool IsActive(ConstructionBarCommand command);

		bool IsVisible(ConstructionBarCommand command);
	}
}
