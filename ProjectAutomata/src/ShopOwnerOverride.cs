/*
 * When the scenario allows shops, a placed shop becomes owned by the settlement of the region
 * containing its tile; otherwise the proposed owner is kept unchanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class ShopOwnerOverride : BuildingBehaviour, IBuildingPlacementOwnerOverride
  {
    private SettlementBase GetSettlement(int x, int y)
    {
      return ManagerBehaviour<RegionManager>.instance.GetRegionByTile(Tile.GetIndex(x, y)).settlement;
    }

    public IActor OverrideOwner(Building prefab, int x, int y, Direction rotation, GameObject context, IActor currentOwner)
    {
      if (!ManagerBehaviour<ScenarioManager>.instance.CanBuildShops())
      {
        return currentOwner;
      }

      return GetSettlement(x, y);
    }
  }
}
