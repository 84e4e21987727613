/*
 * Base for per-player brain data saved with the game; its Initialize and Dispose hooks do nothing
 * here.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AiPlayerBrainState
	{
		public virtual void Initialize(AiPlayer player, AiPlayerBrain brainImpl, bool isLoadedFromSavegame = false)
		{
		}

		public virtual void Dispose()
		{
		}
	}
}
