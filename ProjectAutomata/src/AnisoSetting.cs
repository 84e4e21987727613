namespace ProjectAutomata
{
    /// <summary>
    /// Indexes GameOptions' mapping to AnisotropicFiltering: Disable, Enable and ForceEnable.
    /// </summary>
    public enum AnisoSetting
    {
        DISABLE, ENABLE, FORCE_ENABLE
    }
}
