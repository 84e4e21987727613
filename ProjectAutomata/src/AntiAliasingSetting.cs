namespace ProjectAutomata
{
    /// <summary>
    /// OFF is 0, FXAA 1 and TAA 2, the values stored in the preferences.
    /// </summary>
    public enum AntiAliasingSetting
    {
        OFF, FXAA, TAA
    }
}
