/*
 * Saved round-robin counters: calls since the last action and the player who last acted.
 */
namespace ProjectAutomata
{

[SavegameSpecialSerialized]
public class RoundRobinAiSchedulingStrategyState : AiSchedulingStrategyState
{
	[SavegameSerialized]
	public int daysSinceLastAction;

	[SavegameSerialized]
	public AiPlayer lastActingPlayer;
}

}
