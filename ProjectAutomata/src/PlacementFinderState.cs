namespace ProjectAutomata
{
    /// <summary>
    /// Placement finder lifecycle: stopped, stopping or searching.
    /// </summary>
    public enum PlacementFinderState
    {
        STOPPED,
        STOPPING,
        SEARCHING
    }
}
