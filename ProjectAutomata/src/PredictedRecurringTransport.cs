namespace ProjectAutomata
{
    /// <summary>
    /// One predicted recurring transport: the product, amount, interval in days and warehouse.
    /// </summary>
    public struct PredictedRecurringTransport
    {
        public ProductDefinition definition;
        public int amount;
        public float daysInterval;
        public Warehouse warehouse;
    }
}
