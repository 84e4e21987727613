namespace ProjectAutomata
{
    /// <summary>
    /// How an analysis value is shown: a number, a whole percentage or money.
    /// </summary>
    public enum AnalysisItemType
    {
        AMOUNT,
        PERCENTAGE,
        CURRENCY
    }
}
