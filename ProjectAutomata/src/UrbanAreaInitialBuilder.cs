/*
 * Seeds a new settlement. It queues the settlement type's initial buildings from a deterministic
 * random starting offset, then queues houses tier by tier up to the current population, plus shops
 * for each tier reached. After the initial build, population is lowered to the capacity actually
 * built.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class UrbanAreaInitialBuilder : SettlementBehaviour, IInitialBuildParticipant, IPostInitialBuildParticipant
    {
	private ISettlementUrbanPlanner urbanPlanner => settlement.urbanPlanner;

	public int priority => 150;

        public void PerformInitialBuild(ActorBuildingQueue buildingQueue)
	{
	    BuildInitialBuildings(buildingQueue);
	    BuildHouses();
        }

	private void BuildInitialBuildings(ActorBuildingQueue buildingQueue)
	{
	    var initialBuildings = settlement.type.initialBuildings;
	    var randomIndex = ManagerBehaviour<World>.instance.deterministicRandom.Next(0, initialBuildings.Count);
	    for(var i = 0; i < initialBuildings.Count; ++i)
            {
                // The offset only rotates the order; each initial building is still requested
                // once.
                var prefab = initialBuildings[(i + randomIndex) % initialBuildings.Count];
                buildingQueue.RequestBuilding(prefab, settlement.placementContext);
	    }
	}

	private void BuildHouses()
	{
	    var allTiers = GameData.instance.GetAssets<SettlementTier>(null);
	    allTiers.Sort((x, y) => x.tierId.CompareTo(y.tierId));
	    foreach(var tier in allTiers)
            {
	        var tierPopulationThreshold = settlement.growth.GetTierThreshold(tier);
	        var nextTierPopulationThreshold = tier.nextTier ? settlement.growth.GetTierThreshold(tier.nextTier) : int.MaxValue;
	        // Houses per tier cover the population between this tier's threshold and the next.
	        // E.g. thresholds 0 and 100, population 150 and average capacity 8: tier 0 asks
	        // ceil(100 / 8) = 13. Tier 1 targets 150 - 100 = 50, and if its per-tile capacity
	        // beats tier 0's, its average 20 drops to 20 - 8 = 12, giving ceil(50 / 12) = 5.
	        var populationTargetInTier = Mathf.Min(settlement.population, nextTierPopulationThreshold) - tierPopulationThreshold;
	        var avgHouseCapacityInTier = settlement.type.GetAverageHouseCapacity(tier);
	        if(tier.previousTier && tier.houseCapacityPerTile > tier.previousTier.houseCapacityPerTile)
                {
		    var subtractCapacity = settlement.type.GetAverageHouseCapacity(tier.previousTier);
		    avgHouseCapacityInTier -= subtractCapacity;
		}
	        var houseRequestsInTier = Mathf.CeilToInt((float) populationTargetInTier / avgHouseCapacityInTier);
	        urbanPlanner.ExpandUrbanArea(houseRequestsInTier, tier);
	        BuildTierShops(tier);
	        // The loop stops after the first tier whose next threshold the population has not
	        // reached.
	        if(settlement.population >= nextTierPopulationThreshold)
                {
	            continue;
	        }
	        break;
            }
            ListPool<SettlementTier>.Return(allTiers);
	}

	private void BuildTierShops(SettlementTier tier)
	{
	    var availableShops = settlement.type.GetShops(tier);
	    for(var i = 0; i < tier.placedShopsCount; ++i)
            {
	        // Each slot draws and removes random shops until one is neither built nor queued; once
	        // the list is empty, remaining slots get nothing.
	        while(availableShops.Count > 0)
                {
	            var shop = availableShops.RandomItemAndRemove(true);
	            if(settlement.buildings.Count(shop.building) <= 0 && !settlement.buildingQueue.HasRequestForBuilding(shop.building))
                    {
	                settlement.buildingQueue.RequestBuilding(shop.building, settlement.placementContext);
                        break;
	            }
	        }
	    }
	    ListPool.Return(availableShops);
        }

        public void OnInitialBuildCompleted()
	{
	    // Population is only ever reduced here: 150 with capacity 130 changes by -20, while a
	    // population below capacity changes by 0.
	    var newPopulation = Mathf.Min(settlement.population, settlement.growth.GetPopulationCapacity());
	    settlement.growth.ChangePopulation(newPopulation - settlement.population);
	}
    }
}
