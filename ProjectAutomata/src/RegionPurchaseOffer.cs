/*
 * Holds one actor's offer to buy a region permit for a fixed amount, plus a count of the days left
 * before it lapses. Accepting forwards to TransferRegionOwnership, which charges offeredAmount to
 * the offering actor and pays whoever holds the permit at that moment.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class RegionPurchaseOffer
    {
        [SavegameSerialized]
        public Region region;
        [SavegameSerialized]
        public IActor offeringActor;
        /// <summary>
        /// Like the other fields this is marked for saving, so it is restored after a
        /// load.
        /// </summary>
        [SavegameSerialized]
        public int offeredAmount;
        [SavegameSerialized]
        public int remainingDays;

        public RegionPurchaseOffer() { }

        public RegionPurchaseOffer(Region region, IActor offeringActor, int offeredAmount, int lifetime)
        {
            this.region = region;
            this.offeringActor = offeringActor;
            this.offeredAmount = offeredAmount;
            // remainingDays starts at the given lifetime.
            this.remainingDays = lifetime;
        }

        public void Accept(IActor owner)
        {
            // If the transfer refuses, for instance when the offering actor cannot pay, the permit
            // stays with its holder.
            RegionPurchaseAgent.TransferRegionOwnership(region, offeringActor, offeredAmount);
        }

        public void Reject(IActor owner)
        {
        }
    }
}
