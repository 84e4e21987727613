namespace Blueprints
{
    /// <summary>
    /// The kind of a building stored in a blueprint, taken from the components it has.
    /// </summary>
    public enum BlueprintBuildingType
    {
        Other,
        Factory,
        Farm,
        Warehouse,
        Gatherer
    }
}
