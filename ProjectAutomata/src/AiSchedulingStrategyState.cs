/*
 * Base for per-strategy scheduling state kept in savegames; Initialize does nothing unless
 * overridden.
 */
namespace ProjectAutomata
{
[SavegameSpecialSerialized]
public abstract class AiSchedulingStrategyState
{
	public virtual void Initialize(ReadOnlyList<AiPlayer> players, AiSchedulingStrategy strategy)
	{
	}
}

}
