/*
 * Abstract asset that schedules AI turns: it creates its own saved state object and picks which AI
 * player acts.
 */
using UnityEngine;

namespace ProjectAutomata
{

public abstract class AiSchedulingStrategy : ScriptableObject
{
	public abstract AiSchedulingStrategyState CreateEmptyState();

	public abstract bool TryGetActingPlayer(ReadOnlyList<AiPlayer> players, AiSchedulingStrategyState state, out AiPlayer actingPlayer);
}

}
