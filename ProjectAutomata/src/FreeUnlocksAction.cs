/*
 * Grants each free unlock listed in the personality that the player's tech tree doesn't already
 * have, via UnlockSpendingPoints, and always succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Free Unlocks")]
	public class FreeUnlocksAction : AiPlayerAction
	{
		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			ITechTreeAgent techtree = state.player.Get<ITechTreeAgent>();
			foreach (TechTreeUnlock unlock in state.personality.freeUnlocks)
			{
				if (!techtree.IsUnlocked(unlock))
				{
					techtree.UnlockSpendingPoints(unlock);
				}
			}
			return TaskStatus.Success;
		}
	}
}
