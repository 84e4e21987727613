
/*
 * Tech-tree-driven logistics rules, saved as a savegame component. It tells whether tunnels,
 * bridges and network tiers are unlocked, gives per-tile movement coefficients and network and
 * wormhole cost multipliers, and can override a vehicle's storage capacity through a bool and out
 * value.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public interface ITechTreeLogistics : IActorComponent 
    {
        bool tunnelsAndBridgesUnlocked { get; }
        bool IsNetworkTierUnlocked(ConnectivityNetwork network, int tier);

        float GetMovementCoefficientOnTile(int tile, byte layer, ConnectivityNetwork network);

        double GetNetworkCostMultiplier(ConnectivityNetwork network, int tier);
        double GetWormholeCostMultiplier();

        bool GetStorageCapacityOverride( Vehicle vehicle, out int capacity);
    }
}
