namespace UI.BlueprintsPanel
{
    /// <summary>
    /// One line of the cost panel's list of objects that cannot be placed, with how many and why.
    /// A value type, so the panel writes changed copies back to its list.
    /// </summary>
    public struct CostPaneInvalidObjectEntry
    {
        public string name;
        public int amount;
        public string reason;
    }
}
