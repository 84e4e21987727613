/*
 * Handles the AI's side of settlement advancements in its owned regions. When an advancing
 * settlement has no shop chosen, a random possible shop is selected, and a personality roll may
 * pay out the payable contracts at once. Otherwise contracts are paid out whenever a contract
 * product lacks required resources or its goal is on hold.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Accept Advancement Contract")]
	public class AcceptAdvancementContractAction : AiPlayerAction
	{
		private bool CanProduceForAdvancement(AiPlayer player, SettlementAdvancement advancement)
		{
			BehaviourTreeAiPlayerBrainState state = player.GetBehaviourTreeState();
			foreach (AdvancementContract contract in advancement.contracts)
			{
				if (!player.zones.HasRequiredResources(contract.product))
				{
					return false;
				}
				if (state.IsProductGoalOnHold(contract.product, contract.target.logistics))
				{
					return false;
				}
			}
			return true;
		}

		private void PayOutAdvancement(AiPlayer player, SettlementAdvancement advancement)
		{
			// Walks from the end so a contract removed during PayOut would not shift the ones
			// still to be visited.
			for (int i = advancement.contracts.Count - 1; i >= 0; --i)
			{
				AdvancementContract contract = advancement.contracts[i];
				if (contract.CanPayOut(player))
				{
					contract.PayOut(player);
				}
			}
		}

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
		{
			AiPlayer player = state.player;
			foreach (Region region in player.ownedRegions)
			{
				SettlementAdvancement advancement = region.settlement.advancement;
				if (advancement.isAdvancing)
				{
					if (advancement.selectedShop == null)
					{
						Shop selectedShop = Utils.RandomItem(advancement.possibleShops);
						advancement.SelectShop(selectedShop);
						// With payOutAdvancementChance 0.1, a draw of 0.05 pays out and skips the
						// production check below.
						if (UnityEngine.Random.value < player.personality.payOutAdvancementChance)
						{
							PayOutAdvancement(player, advancement);
							continue;
						}
					}

					if (!CanProduceForAdvancement(player, advancement))
					{
						PayOutAdvancement(player, advancement);
					}
				}
			}

			return TaskStatus.Success;
		}
	}
}
