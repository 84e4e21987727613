namespace ProjectAutomata {
    /// <summary>
    /// Whether the local player has what an unforced world event needs before it may start: at
    /// least one of each catalyst building, and for dynamic events the catalyst technologies
    /// (all of them, or any one of them, as the event asks).
    /// </summary>
    public static class WorldEventCatalystsChecker {
        public static bool PlayerHasAllNeededCatalysts(WorldEventDataBase data) {
            IActor player = Player.activeActor;
            if (player == null)
                return false;

            if (data.catalystBuildings != null) {
                foreach (Building building in data.catalystBuildings) {
                    if (building != null && player.buildings.Count(building) <= 0)
                        return false;
                }
            }

            var dynamicData = data as DynamicWorldEventData;
            if (dynamicData == null || dynamicData.catalystTechnologies == null || dynamicData.catalystTechnologies.Count == 0)
                return true;

            bool anyUnlocked = false;
            foreach (TechTreeUnlock unlock in dynamicData.catalystTechnologies) {
                bool unlocked = unlock != null && player.techTree.IsUnlocked(unlock);
                if (!unlocked && dynamicData.allCatalystTechnologiesRequired)
                    return false;
                anyUnlocked |= unlocked;
            }

            return anyUnlocked;
        }
    }
}
