/*
 * Makes vehicle routing and placement validation avoid busy tiles using the traffic heatmap, and
 * does nothing when the heatmap manager is absent or not yet initialized.
 */
using UnityEngine;

namespace ProjectAutomata
{

public class HeatmapModule : ConnectivityNetworkLayerModule
{
    public bool useHeatmap = true;
    public int maxHeatPathfinderRootCost;
    public float heatmapValidationThreshold;
    
    public override void Initialize(bool isLoadedFromSavegame)
    {
        useHeatmap &= ManagerBehaviour<TrafficHeatmapManager>.instance != null;
    }

    public override int OnVehiclePathfinderGetAdditionalCost(int @from, int to, int approachedFrom, AStarOpenListNode node,
        int cost)
    {
        if(useHeatmap && ManagerBehaviour<TrafficHeatmapManager>.instance.initialized)
        {
            // The cost grows with the square: heat 0.5 and maxHeatPathfinderRootCost 10 give 5,
            // which adds 25.
            var heat = ManagerBehaviour<TrafficHeatmapManager>.instance.GetHeatClamped(to) * maxHeatPathfinderRootCost;
            return (int)(heat * heat) + cost;
        }
        return cost;
    }

    public override bool Validate(int from, int to)
    {
        // Passes unless the heat at the destination tile exceeds the threshold.
        return !useHeatmap || !ManagerBehaviour<TrafficHeatmapManager>.instance.initialized || ManagerBehaviour<TrafficHeatmapManager>.instance.GetHeatClamped(to) <= heatmapValidationThreshold;
    }
}

}
