/*
 * Event sent through EventDispatcher when a region purchase offer changes state. New, Accepted and
 * Rejected each build the event with the matching state and dispatch it at once. The offer window
 * opens on NEW and closes on the other states.
 */
namespace ProjectAutomata
{
    public struct RegionPurchaseOfferEvent
    {
        public RegionPurchaseOffer offer;
        public RegionPurchaseOfferState state;

        public RegionPurchaseOfferEvent(RegionPurchaseOffer offer, RegionPurchaseOfferState state)
        {
            this.offer = offer;
            this.state = state;
        }

        public static void New(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.NEW));
        public static void Accepted(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.ACCEPTED));
        public static void Rejected(RegionPurchaseOffer offer) => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new RegionPurchaseOfferEvent(offer, RegionPurchaseOfferState.REJECTED));
    }
}
