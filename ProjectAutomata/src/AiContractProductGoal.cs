/*
 * Represents an AI production goal tied to an accepted contract. It derives the daily output still
 * needed from the player's matching contract, reports infinite urgency, and cannot be put on hold.
 * The need reaches zero once everything is delivered or reserved, which is what IsSatisfied tests.
 */
using System;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class AiContractProductGoal : AiProductGoal
    {
        public AiContractProductGoal()
        {
        }

        public AiContractProductGoal(Contract contract)
            : base(contract.product, contract.target.logistics)
        {
        }

        public override bool canBePutOnHold => false;

        public override bool IsSatisfied(AiPlayer player)
        {
            return Mathf.Approximately(GetDailyNeed(player), 0);
        }

        public override float GetDailyNeed(AiPlayer player)
        {
            var settlement = destination.settlement;

            if (!player.contracts.TryGetContract(product, settlement, out var contract))
            {
                // With no matching contract for this product and settlement the need is negative
                // infinity, not zero.
                return float.NegativeInfinity;
            }

            // Reserved amounts are subtracted here, not added.
            var productsRequired = contract.amount - contract.delivered - contract.reserved;
            var numberOfDays = GetContractRemainingTime(contract);
            return (float)productsRequired / numberOfDays;
        }

        private int GetContractRemainingTime(Contract contract)
        {
            if (contract is DeliveryContract deliveryContract)
            {
                return deliveryContract.remainingDays;
            }

            if (contract is AdvancementContract)
            {
                // Advancement contracts use a virtual remaining-day count from the accepting AI's
                // personality; the cast requires the accepting actor to be an AiPlayer.
                return ((AiPlayer) contract.acceptedActor).personality.advancementContractsVirtualRemainingDays;
            }

            // Any other contract type is unsupported and throws.
            throw new InvalidOperationException();
        }

        public override float GetUrgency(AiPlayer player)
        {
            return float.PositiveInfinity;
        }
    }
}
