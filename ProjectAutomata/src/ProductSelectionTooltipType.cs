namespace ProjectAutomata
{
    /// <summary>
    /// Chooses a simple or an advanced tooltip for product selection.
    /// </summary>
    public enum ProductSelectionTooltipType
    {
        SIMPLE,
        ADVANCED,
    }
}
