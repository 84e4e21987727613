namespace UI.BlueprintsPanel
{
    /// <summary>
    /// What the blueprints panel is doing: listing layouts, recording a new one, or placing the
    /// selected one.
    /// </summary>
    public enum BlueprintPanelMode
    {
        Default,
        CreatingNewBlueprint,
        PlacingBlueprint
    }
}
