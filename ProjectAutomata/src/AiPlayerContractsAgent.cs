/*
 * Extends the contracts agent for AI players. While a contract is active, it switches off every
 * owned building whose current recipe uses the contracted product. When the contract completes, it
 * switches those buildings back on and clears warehouse routes that send that product to the
 * contract's target. In both cases this work runs before the base contract handling.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AiPlayerContractsAgent : ContractsAgent
    {
        protected override void OnContractAccepted(Contract contract)
        {
            SetRecipeUsersState(contract.product, false);
            base.OnContractAccepted(contract);
        }

        protected override void OnContractCompleted(Contract contract)
        {
            SetRecipeUsersState(contract.product, true);
            ClearContractDestinations(contract);
            base.OnContractCompleted(contract);
        }

        /// <summary>
        /// Scans every recipe user the actor owns. The inner break stops at the first matching
        /// ingredient, so a recipe that lists the product twice is toggled once. The flag is set
        /// whatever its earlier value, so re-enabling also turns on any such building the player
        /// had switched off separately.
        /// </summary>
        private void SetRecipeUsersState(ProductDefinition product, bool state)
        {
            foreach(RecipeUser user in actor.buildings.recipeUsers)
            {
                foreach(Product ingredient in user.currentRecipe.ingredients)
                {
                    if(ingredient.definition == product)
                    {
                        user.building.SetStateFlag(BuildingStateFlags.UserEnabled, state);
                        break;
                    }
                }
            }
        }

        private void ClearContractDestinations(Contract contract)
        {
            // The cast is unchecked, so this path requires the actor to be an AiPlayer.
            AiPlayer aip = (AiPlayer)actor;
            foreach(Region r in aip.ownedRegions)
            {
                aip.zones.TryGetZones(r, out var zones);
                ClearContractDestinations(contract, zones.industrialZone);
                ClearContractDestinations(contract, zones.ruralZone);
            }
        }

        private void ClearContractDestinations(Contract contract, RegionZone zone)
        {
            foreach(var warehouse in zone.warehouses)
            {
                var manualDestManager = warehouse.GetComponent<ManualDestinationManager>();
                // Walks the slots from last to first. A slot is cleared only when its product and
                // its destination both match the contract's product and the target's logistics.
                for(int i=manualDestManager.slots.Count - 1; i >= 0 ; i--)
                {
                    var slot = manualDestManager.slots[i];
                    if(slot.product == contract.product && slot.destination == contract.target.logistics)
                    {
                        slot.Clear();
                    }
                }
            }
        }
    }
}
