namespace ProjectAutomata
{
    /// <summary>
    /// Names of the GameData groups that building categories are filed under, for
    /// GameDataObjectProperty filters.
    /// </summary>
    public static class BuildingCategoryRepositoryRedirector
    {
        public const string buildingCategories = "buildingCategories";
    }
}
