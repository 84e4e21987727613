/*
 * Scheduling asset that lets AI players act one at a time in list order, one turn for every
 * interval calls.
 */
using UnityEngine;

namespace ProjectAutomata
{

[CreateAssetMenu(menuName = "Rise of Industry/AI/Round Robin Scheduling Strategy")]
public class RoundRobinAiSchedulingStrategy : AiSchedulingStrategy
{
	public int interval = 7;

	public override AiSchedulingStrategyState CreateEmptyState()
	{
		return new RoundRobinAiSchedulingStrategyState();
	}

	public override bool TryGetActingPlayer(ReadOnlyList<AiPlayer> players, AiSchedulingStrategyState state, out AiPlayer actingPlayer)
	{
		actingPlayer = null;
		if (players.count == 0)
		{
			return false;
		}
		RoundRobinAiSchedulingStrategyState roundRobinState = (RoundRobinAiSchedulingStrategyState)state;
		// Each call counts as one day. With an interval of 7, the first six calls return false and
		// the seventh picks a player and resets the count; an empty list returns before counting.
		roundRobinState.daysSinceLastAction++;
		if (roundRobinState.daysSinceLastAction < interval)
		{
			return false;
		}
		roundRobinState.daysSinceLastAction = 0;
		if (roundRobinState.lastActingPlayer == null)
		{
			actingPlayer = players[0];
		}
		else
		{
			// Picks the player after the last one, wrapping to index 0. If the last player has
			// left the list, actingPlayer stays null and is stored, so the next turn restarts at
			// players[0].
			for (int i = 0; i < players.count; i++)
			{
				AiPlayer aiPlayer = players[i];
				if (roundRobinState.lastActingPlayer == aiPlayer)
				{
					actingPlayer = players[(i + 1) % players.count];
					break;
				}
			}
		}
		roundRobinState.lastActingPlayer = actingPlayer;
		return true;
	}
}

}
