namespace ProjectAutomata
{
    /// <summary>
    /// Sent by HelpManager every frame while any help condition is active, for the conditions that
    /// wait for time to pass.
    /// </summary>
    public struct HelpTickEvent
    {
    }
}
