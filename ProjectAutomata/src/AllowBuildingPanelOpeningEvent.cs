namespace ProjectAutomata
{
    /// <summary>
    /// Lets building panels open again after a RestrictBuildingPanelOpeningEvent. WindowManager
    /// receives it.
    /// </summary>
    public struct AllowBuildingPanelOpeningEvent
    {
    }
}
