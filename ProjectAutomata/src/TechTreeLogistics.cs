/*
 * Answers tech-tree questions about logistics: whether network tiers and tunnels or bridges are
 * available, which speed and cost multipliers apply, and whether a vehicle's storage capacity is
 * overridden. One implementation gives the neutral answer to each question, with everything
 * available and factors of 1. The other looks up configured unlock entries by network name and
 * tier. On every call it asks the actor's ITechTreeAgent whether each entry's unlock is
 * researched. Vehicle capacity overrides are the only cached state; OnUnlocked writes them while
 * subscribed between OnActorAwake and OnDestroy, and GetStorageCapacityOverride reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Neutral variant: nothing is gated, every speed and cost factor is 1, and no vehicle gets a
    /// capacity override.
    /// </summary>
    [SavegameEntityComponent]
    public class FullyUnlockedTechTreeLogistics : ActorComponent, ITechTreeLogistics
    {
        public bool tunnelsAndBridgesUnlocked => true;

        public bool IsNetworkTierUnlocked(ConnectivityNetwork network, int tier)
        {
            return true;
        }

        public float GetMovementCoefficientOnTile(int tile, byte layer, ConnectivityNetwork network)
        {
            return 1.0f;
        }

        public double GetNetworkCostMultiplier(ConnectivityNetwork network, int tier)
        {
            return 1.0;
        }

        public double GetWormholeCostMultiplier()
        {
            return 1.0;
        }

        public bool GetStorageCapacityOverride(Vehicle vehicle, out int capacity)
        {
            // The out value must be assigned; returning false marks this 0 as meaning no override.
            capacity = 0;
            return false;
        }
    }
    
    /// <summary>
    /// Gated variant whose answers follow research progress; the three arrays and the capacity list
    /// must be non-null, since the methods iterate them without checks.
    /// </summary>
    public class TechTreeLogistics : ActorComponent, ITechTreeLogistics
    {
        [Serializable]
        public class VehicleCapacityUnlock
        {
            [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
            public TechTreeGenericUnlock unlock;
            
            [GameDataObjectProperty(typeof(Vehicle))]
            public Vehicle vehicle;
            
            /// <summary>
            /// Capacity stored for the vehicle once the unlock fires; it replaces any earlier
            /// override for the same vehicle.
            /// </summary>
            public int capacityOverride;
        }
        
        [Serializable]
        public class ConnectivityNetworkTierUnlock
        {
            [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
            public TechTreeGenericUnlock unlock;
            
            /// <summary>
            /// Matched against ConnectivityNetwork.networkName ignoring case.
            /// </summary>
            public string network;
            
            public int tier;
        }
        
        [Serializable]
        public class ConnectivityNetworkTierSpeedUnlock
        {
            [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
            public TechTreeGenericUnlock unlock;
            
            public string network;
            
            /// <summary>
            /// A negative tier matches every tier of the network.
            /// </summary>
            public int tier;
            
            public float speedMultiplicator;
        }
        
        [Serializable]
        public class ConnectivityNetworkTierCostUnlock
        {
            [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
            public TechTreeGenericUnlock unlock;
            
            public string network;
            
            public int tier;
            
            /// <summary>
            /// Returned unchanged by GetNetworkCostMultiplier, widened to double.
            /// </summary>
            public float costMultiplicator;
        }

        public ConnectivityNetworkTierUnlock[] networkTierUnlocks;
        public ConnectivityNetworkTierSpeedUnlock[] networkSpeedUnlocks;
        public ConnectivityNetworkTierCostUnlock[] networkCostUnlocks;
        
        [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
        public TechTreeGenericUnlock tunnelsAndBridgesUnlock;
        [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
        public TechTreeGenericUnlock tunnelsBridgesSpeedUnlock;
        /// <summary>
        /// Multiplied onto the coefficient for movement on layer 1 once tunnelsBridgesSpeedUnlock
        /// is researched.
        /// </summary>
        public float tunnelsBridgesSpeedUnlockMultiplier;
        [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
        public TechTreeGenericUnlock tunnelsBridgesCostUnlock;
        /// <summary>
        /// Returned by GetWormholeCostMultiplier, subject to tunnelsBridgesCostUnlock.
        /// </summary>
        public float tunnelsBridgesCostUnlockMultiplier;

        public List<VehicleCapacityUnlock> vehicleCapacityUnlocks;

        /// <summary>
        /// Filled only by OnUnlocked; its keys are vehicles whose capacity unlock was researched
        /// while this component was subscribed.
        /// </summary>
        private Dictionary<Vehicle, int> _vehicleCapacityOverrides = new Dictionary<Vehicle, int>();

        /// <summary>
        /// Resolved through the actor on every access, not cached.
        /// </summary>
        private ITechTreeAgent techTree => actor.Get<ITechTreeAgent>();
        /// <summary>
        /// Without a configured unlock, tunnels and bridges count as always available.
        /// </summary>
        public bool tunnelsAndBridgesUnlocked => ReferenceEquals(tunnelsAndBridgesUnlock, null) || techTree.IsUnlocked(tunnelsAndBridgesUnlock);

        public bool IsNetworkTierUnlocked(ConnectivityNetwork network, int tier)
        {
            // The first entry matching the network name (case-insensitive) and tier decides; a
            // tier with no entry counts as unlocked.
            foreach (var tierUnlock in networkTierUnlocks)
            {
                if (String.Equals(network.networkName, tierUnlock.network, StringComparison.OrdinalIgnoreCase) &&
                    tierUnlock.tier == tier)
                    return techTree.IsUnlocked(tierUnlock.unlock);
            }

            return true;
        }

        public float GetMovementCoefficientOnTile(int tile, byte layer, ConnectivityNetwork network)
        {
            float coefficient = 1.0f;
            // Speed tiers only apply on layer 0 and only where the network has a TierModule; layer
            // 1 only gets the tunnel/bridge multiplier.
            TierModule tierModule = network.realityLayer.GetModule<TierModule>();

            // Layer 0 takes the first researched entry whose network matches and whose tier is
            // negative or equals the tile's tier; its multiplier replaces 1 rather than
            // multiplying it.
            if (layer == 0 && tierModule != null)
            {
                foreach (var tierUnlock in networkSpeedUnlocks)
                {
                    if (String.Equals(network.networkName, tierUnlock.network, StringComparison.OrdinalIgnoreCase) &&
                        (tierUnlock.tier < 0 || tierUnlock.tier == tierModule.GetTier(tile)) &&
                        techTree.IsUnlocked(tierUnlock.unlock))
                    {
                        coefficient = tierUnlock.speedMultiplicator;
                        break;
                    }
                }
            }
            
            // The two layer branches exclude each other, so on layer 1 the result is 1 or the
            // tunnel/bridge multiplier; with a researched multiplier of 2, 1 times 2 gives 2. Any
            // other layer always gets 1.
            if (layer == 1 && techTree.IsUnlocked(tunnelsBridgesSpeedUnlock))
                coefficient *= tunnelsBridgesSpeedUnlockMultiplier;
            
            return coefficient;
        }

        public double GetNetworkCostMultiplier(ConnectivityNetwork network, int tier)
        {
            // Only entries whose unlock is researched count, so the first researched match wins;
            // none gives 1.
            foreach (var tierUnlock in networkCostUnlocks)
            {
                if (String.Equals(network.networkName, tierUnlock.network, StringComparison.OrdinalIgnoreCase) &&
                    tierUnlock.tier == tier && techTree.IsUnlocked(tierUnlock.unlock))
                    return tierUnlock.costMultiplicator;
            }

            return 1.0;
        }

        public double GetWormholeCostMultiplier()
        {
            // Without a configured unlock the multiplier applies at once. With one, it stays at 1
            // until it is researched.
            if (tunnelsBridgesCostUnlock && !techTree.IsUnlocked(tunnelsBridgesCostUnlock))
                return 1.0;
            
            return tunnelsBridgesCostUnlockMultiplier;
        }

        public bool GetStorageCapacityOverride(Vehicle vehicle, out int capacity)
        {
            // With no entry, TryGetValue leaves capacity at 0 and returns false.
            return _vehicleCapacityOverrides.TryGetValue(vehicle, out capacity);
        }

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);
            
            // Overrides are filled only from unlock events raised after this subscription; unlocks
            // done before it leave no override.
            actor.techTree.onUnlocked += OnUnlocked;
        }

        private void OnDestroy()
        {
            // Removing the handler stops the tech tree from calling into this destroyed component.
            actor.techTree.onUnlocked -= OnUnlocked;
        }

        private void OnUnlocked(TechTreeUnlock unlock)
        {
            // Every entry tied to this unlock is applied in list order, so when two entries name
            // the same vehicle the later one's capacity stays; for example 10 then 20 leaves 20.
            for (int i = 0; i < vehicleCapacityUnlocks.Count; ++i)
            {
                var vehicleCapacityUnlock = vehicleCapacityUnlocks[i];
                if (vehicleCapacityUnlock.unlock == unlock)
                    _vehicleCapacityOverrides[vehicleCapacityUnlock.vehicle] = vehicleCapacityUnlock.capacityOverride;
            }
        }
    }
}
