/*
 * Carries the actor who bought a company share as the payload of an event.
 */
using ProjectAutomata;

namespace ProjectAutomata
{
    public struct CompanySharePurchasedEvent
    {
        public CompanySharePurchasedEvent(IActor buyer) { this.buyer = buyer; }

        public IActor buyer;
    }
}
