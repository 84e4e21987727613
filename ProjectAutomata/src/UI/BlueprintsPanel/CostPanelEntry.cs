namespace UI.BlueprintsPanel
{
    /// <summary>
    /// One line of the blueprint cost panel: all objects with the same name, counted and with
    /// their costs summed. A value type, so the panel writes changed copies back to its list.
    /// </summary>
    public struct CostPanelEntry
    {
        public string name;
        public int amount;
        public double totalCost;
        public string totalCostString;
        public CostPanelEntryType type;
    }
}
