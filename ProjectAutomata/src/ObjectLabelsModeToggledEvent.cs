namespace ProjectAutomata
{
    /// <summary>
    /// Sent when the player toggles the object labels mode.
    /// </summary>
    public struct ObjectLabelsModeToggledEvent
    {
    }
}
