namespace ProjectAutomata
{
    /// <summary>
    /// Shows again the windows that a HideAllWindowsExceptThisEvent hid. WindowManager receives it.
    /// </summary>
    public struct ShowAllHiddenWindowsEvent
    {
    }
}
