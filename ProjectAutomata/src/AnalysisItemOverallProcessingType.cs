namespace ProjectAutomata
{
    /// <summary>
    /// How logged analysis values combine into an overall value: summed, or averaged over the
    /// entries.
    /// </summary>
    public enum AnalysisItemOverallProcessingType
    {
        SUMMED,
        AVERAGED
    }
}
