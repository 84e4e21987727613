/*
 * Brain asset interface that creates a player's empty state and drives that player per turn and
 * per tick.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class AiPlayerBrain : ScriptableObject
	{
		public abstract AiPlayerBrainState CreateEmptyState();
		public abstract void TakeTurn(AiPlayer player);
		public abstract AiPlayerTurnResult Tick(AiPlayer player);
	}
}
