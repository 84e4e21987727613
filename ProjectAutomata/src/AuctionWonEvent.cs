namespace ProjectAutomata
{
    /// <summary>
    /// Event payload raised when an auction's reward is claimed by its highest bidder.
    /// </summary>
    public struct AuctionWonEvent
    {
        public IActor actor;
        public Auction auction;
    }
}
