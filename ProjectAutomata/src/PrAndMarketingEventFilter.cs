namespace ProjectAutomata
{
    /// <summary>
    /// Filters PR and marketing events by ownership: none, owned only or non-owned only.
    /// </summary>
    public enum PrAndMarketingEventFilter
    {
        NONE = 0,
        ONLY_OWNED = 1,
        ONLY_NON_OWNED = 2,
    }
}
