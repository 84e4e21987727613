namespace UI.BlueprintsPanel
{
    /// <summary>
    /// Which list of the cost panel an entry goes into.
    /// </summary>
    public enum CostPanelEntryType
    {
        Building,
        ConnectivityTile
    }
}
