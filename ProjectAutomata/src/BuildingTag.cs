/*
 * Building tags stored as game data under the buildingTags type, with shortcuts for tags the code
 * looks up by name.
 */
namespace ProjectAutomata
{
    using System;

    [Serializable, SavegameGameDataObject(gameDataType = "buildingTags")]
    public class BuildingTag : Tag<BuildingTag>
    {
        /// <summary>
        /// Each shortcut asks GameData.instance for the asset on every access and caches nothing,
        /// so GameData must be loaded before any of them is read.
        /// </summary>
        public static BuildingTag DecorationTag => GameData.instance.GetAsset<BuildingTag>("Decoration");
        public static BuildingTag FactoryTag => GameData.instance.GetAsset<BuildingTag>("Factory");
        public static BuildingTag FarmTag => GameData.instance.GetAsset<BuildingTag>("Farm");
        public static BuildingTag GathererTag => GameData.instance.GetAsset<BuildingTag>("Gatherer");
        public static BuildingTag IndustrialTag => GameData.instance.GetAsset<BuildingTag>("Industrial");
        public static BuildingTag LogisticsTag => GameData.instance.GetAsset<BuildingTag>("Logistics");
        public static BuildingTag ModuleTag => GameData.instance.GetAsset<BuildingTag>("Module");
        public static BuildingTag ModuleOwnerTag => GameData.instance.GetAsset<BuildingTag>("Module Owner");
        public static BuildingTag RecipeUserTag => GameData.instance.GetAsset<BuildingTag>("Recipe User");
        public static BuildingTag ResidentialTag => GameData.instance.GetAsset<BuildingTag>("Residential");
        public static BuildingTag ShopTag => GameData.instance.GetAsset<BuildingTag>("Shop");
        public static BuildingTag UrbanTag => GameData.instance.GetAsset<BuildingTag>("Urban");
        public static BuildingTag WholesalerTag => GameData.instance.GetAsset<BuildingTag>("Wholesaler");
        public static BuildingTag PollutionManagementTag => GameData.instance.GetAsset<BuildingTag>("PollutionManagement");
    }
}
