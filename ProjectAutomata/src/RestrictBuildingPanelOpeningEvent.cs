namespace ProjectAutomata
{
    /// <summary>
    /// Keeps building panels from opening until an AllowBuildingPanelOpeningEvent. WindowManager
    /// receives it.
    /// </summary>
    public struct RestrictBuildingPanelOpeningEvent
    {
    }
}
