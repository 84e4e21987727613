/*
 * Static helpers that adjust logistics settings for custom deliveries. They clear manual
 * destination slots that route a product to a destination, remove a product from a destination's
 * accepted list, and add a product when the destination does not yet accept it. List changes go
 * through UpdateLogistics with a pooled list, which is returned only after that call has copied
 * its contents.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public static class CustomDeliveryHelper
    {
        public static void ClearOrigins(BuildingLogistics destination, ProductDefinition definition, IActor deliverer)
        {
            // Walks every building in deliverer.buildings; buildings without a
            // ManualDestinationManager are skipped.
            foreach (var building in deliverer.buildings)
            {
                var managers = building.GetComponent<ManualDestinationManager>();
                if (managers)
                {
                    for (int i = managers.slots.Count - 1; i >= 0; i--)
                    {
                        var slot = managers.slots[i];
                        // A slot is cleared only when both its destination and its product match.
                        if (slot.destination != destination || slot.product != definition)
                            continue;

                        slot.Clear();
                    }
                }
            }
        }

        public static void ClearDestination(BuildingLogistics destination, ProductDefinition contractProduct)
        {
            var newAccepted = ListPool<ProductDefinition>.Get();
            foreach (var product in destination.accepted)
            {
                // Drops every entry equal to contractProduct, so duplicates are removed as well.
                if (product != contractProduct)
                    newAccepted.Add(product);
            }

            destination.UpdateLogistics(newAccepted, null);
            
            ListPool<ProductDefinition>.Return(newAccepted);
        }

        public static bool MakeDestinationAcceptContractProduct(BuildingLogistics destination, ProductDefinition contractProduct, IActor deliverer)
        {
            // Returns false without changes when the destination already accepts the product for
            // this deliverer; true means the accepted list was extended.
            if (!destination.Accepts(deliverer, contractProduct))
            {
                var newAccepted = ListPool<ProductDefinition>.Get();
                foreach (var product in destination.accepted)
                {
                    newAccepted.Add(product);
                }
                newAccepted.Add(contractProduct);

                destination.UpdateLogistics(newAccepted, null);
                
                ListPool<ProductDefinition>.Return(newAccepted);
                return true;
            }

            return false;
        }
    }
}
