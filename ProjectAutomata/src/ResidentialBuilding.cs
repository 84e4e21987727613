/*
 * Residential building component that stores its tier and a capacity derived from it. Before it is
 * built, it clears existing buildings from its footprint. Kill and Resurrect move that capacity
 * out of and back into the settlement population.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ResidentialBuilding : BuildingBehaviour, IBuildingWillBeBuiltCallbackReceiver, IKillable
    {
	[SavegameSerialized]
	public int capacity;
	[SavegameSerialized]
	private SettlementTier _tier;
	[SavegameSerialized]
	private bool _isDead;

	public SettlementTier tier => _tier;

	public void SetTier(SettlementTier tier)
	{
	    _tier = tier;
	    // Capacity is per-tile capacity times footprint area, e.g. 4 per tile on a 2×2 house gives
	    // 16.
	    capacity = _tier.houseCapacityPerTile * building.topology.area;
	}

	public void OnWillBeBuilt(IActor owner, Building prefab, int x, int y, Direction rotation)
	{
	    var list = ListPool<IDemolishable>.Get();
	    var tiles = ListPool<int>.Get();
	    building.topology.GetAffectedTiles(Tile.GetIndex(x, y), rotation, tiles);
	    foreach(var tile in tiles)
            {
		// A multi-tile building is found on several footprint tiles, so repeats are skipped before
		// Demolish.All.
		if(ManagerBehaviour<BuildingManager>.instance.TryGetBuilding(tile, out var building) && !list.Contains(building))
                {
		    list.Add(building);
		}
	    }
	    Demolish.All(list, owner);
	    ListPool<int>.Return(tiles);
	    ListPool<IDemolishable>.Return(list);
	}

	public bool isDead => _isDead;

	public void Kill()
	{
	    // Repeated calls subtract the capacity and send the event only once.
	    if(_isDead)
            {
		return;
	    }
	    settlement.growth.ChangePopulation(-capacity);
	    _isDead = true;
	    ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ResidentialBuildingDeathEvent(building));
        }

        public void Resurrect()
	{
	    _isDead = false;
	    settlement.growth.ChangePopulation(capacity);
	}
    }
}
