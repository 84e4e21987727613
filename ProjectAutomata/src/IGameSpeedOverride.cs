/*
 * May replace the current speed level, returning true and the new level when it does.
 */
namespace ProjectAutomata
{
	public interface IGameSpeedOverride
	{
		bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel);
	}
}
