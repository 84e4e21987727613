/*
 * Carries the inputs for one placement search: owner, zone, search area, warehouse, hub data,
 * recipes and where the connections should lead.
 */
namespace ProjectAutomata {
    public class PlacementContext {
        public IActor owner { get; set; }
        public RegionZone zone { get; set; }
        public IPlacementArea placementArea { get; set; }
        public Warehouse warehouse { get; set; }
        public Building hubPrefab { get; set; }
        public int hubTile { get; set; }
        public Direction hubRotation { get; set; }
        public Building hub { get; set; }
        public Recipe recipe;
        
        public Recipe recipeToSelectAtStart;


        /// <summary>
        /// With TILE, a negative connectionsTarget makes PlacementValidator skip the path search
        /// entirely.
        /// </summary>
        public PlacementConnectionTargetType connectionsTargetType { get; set; } = PlacementConnectionTargetType.TILE;
        public int connectionsTarget { get; set; }
    }
}
