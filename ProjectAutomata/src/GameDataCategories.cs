namespace ProjectAutomata
{
    /// <summary>
    /// Group names of GameData's DataCategory assets, as written in GameDataObjectProperty.
    /// </summary>
    public static class GameDataCategories
    {
        public const string buildingCategories = "buildingCategories";
    }
}
