/*
 * Sends a harvester's stored recipe output to its hub. Requests are made only when the base checks
 * pass and the hub has a current recipe. Each result product with stock gets one delivery request
 * for its whole stored amount.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class HarvesterTransportManagerUser : TransportManagerUser, ITransportRequestValidatorBehaviour
    {
        private LazyComponentRef<Harvester> _harvester;

        private Harvester harvester => _harvester.Get(this);

        private Recipe recipe => harvester.hub?.currentRecipe;

        protected override bool CanMakeTransportRequests()
        {
            // A missing hub gives a null recipe, which fails this Unity object check.
            return base.CanMakeTransportRequests() && recipe;
        }

        protected override void MakeTransportRequests()
        {
            foreach(Product product in recipe.result)
            {
                int amount = building.storage.Count(product.definition);
                // Products with no stock are skipped so that no empty request is queued.
                if (amount <= 0)
                    continue;

                transport.EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, harvester.hub.logistics, defaultFleet.vehiclePrefab.networkManager, product.definition, amount, this, paymentHandler);
            }
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }
    }
}
