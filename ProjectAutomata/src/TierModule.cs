using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// responsible for integrating multiple tiers of connectivity networks on a single layer
    /// preconditions: all connectivity networks with this module need to have the same layer. Otherwise, the network
    /// won't be resolved.
    /// </summary>
    public class TierModule : ConnectivityNetworkLayerModule
    {
        /// <summary>
        /// Contains the different tier configurations for this network. The first one at index 0 with tier = 0 MUST
        /// ALWAYS be present
        /// </summary>
        public ReadOnlyList<ConnectivityNetworkTierConfig> tiers => new ReadOnlyList<ConnectivityNetworkTierConfig>(_tiers);

        /// <summary>
        /// After Initialize this list is sorted by tier, so a list index equals the tier value as
        /// long as tiers are numbered 0, 1, 2 without gaps.
        /// </summary>
        private List<ConnectivityNetworkTierConfig> _tiers = new List<ConnectivityNetworkTierConfig>();

        /// <summary>
        /// tile to tier mapping for efficient loopups
        /// </summary>
        protected byte[] tileTiers;

        /// <summary>
        /// Assign new tier for the network tile so it can be called within events
        /// preconditions: tile is less than World.SizeIndex
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="tier"></param>
        public void SetTier(int tile, byte tier)
        {
            // The tile update is forced so the visualization and pathfinding pick up the new tier.
            tileTiers[tile] = tier;
            layer.UpdateTile(tile,true);
        }

        /// <summary>
        /// Return the tier of this network tile
        /// preconditions: tile is less than World.SizeIndex
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetTier(int tile)
        {
            return tileTiers[tile];
        }

        public void SetTierPath(List<int> path, byte tier, IActor ownershipFilter=null)
        {
            var wormholes = ListPool<int>.Get();
            // The path is first expanded into every tile it covers, and only those tiles are
            // retiered.
            PathHelper.FillWormholes(path,wormholes);

            bool nullFilter = ownershipFilter == null;
            
            for (int i = 0; i < wormholes.Count; i++)
            {
                int tile = wormholes[i];
                // With a filter set, tiles owned by other actors keep their tier.
                if(nullFilter || layer.GetOwner(tile) == ownershipFilter)
                    SetTier(tile,tier);
            }
            
            ListPool<int>.Return(wormholes);
        }

        /// <summary>
        /// Gets the cost multiplier of the passed tier. Useful for paths that have multiple different tiers and need
        /// to be charged. More economic way than assigning the tiers to the networks individually.
        /// </summary>
        /// <param name="tier"></param>
        /// <returns></returns>
        public double GetCostMultiplier(int tier)
        {
            return _tiers[tier].costModifier;
        }

        /// <summary>
        /// Return the upgrade cost for the provided path. Assumes that the path will be later on 'upgraded' to the
        /// passed tier (always the higher value), but that the tiles currently have set a different value (always
        /// smaller e.g. tier 0 to tier 1). Assumes that the path also only contains 'upgradeable' tiles and so 
        /// will not included any other types of tiles in the cost calculation.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tier"></param>
        /// <returns></returns>
        public double GetUpgradeCost(List<int> path, int tier)
        {
            double cost = 0;
            for (int i = 0; i < path.Count; i++)
            {
                int tile = path[i];
                if (layer.At(tile))
                {
                    byte tileTier = GetTier(tile);
                    if (tileTier == tier) //unnecessary calculation
                        continue;
                    
                    //substract the costs of the old tier
                    double oldCost = _tiers[tileTier].costModifier*layer.connectionCost*network.possibleConnectionDirections;
                    
                    //add the costs of the new tier
                    double newCost = _tiers[tier].costModifier*layer.connectionCost*network.possibleConnectionDirections;

                    cost += newCost - oldCost;
                }
            }

            return cost;
        }
        
        /// <summary>
        /// Return the speed modifier for the provided tier
        /// </summary>
        /// <param name="tier"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetMovementCoefficient(int tier)
        {
            return tiers[tier].speedModifier;
        }

        #region events
        protected virtual ulong _ApplyVisualizationState(ulong value, int tier, ref ulong additional)
        {
            int visOffset = visualizationStateOffsets[0];
            // Only four bits are stored, so tiers above 15 wrap around.
            ulong tierVis = (ulong) (tier & 0b1111) << visOffset;
            ulong allTiers = ((ulong) 0b1111 << visOffset);
            // The old tier bits are cleared first so that lowering a tier cannot leave stale bits
            // set.
            value = value & ~allTiers;
            
            value |= tierVis;
            return value;
        }
        #endregion
        
        #region overrides
        //as this thing applies mostly to connectivity networks, we want to grab the visualization before the connectivity
        //module in order to apply the state determined by this module after the connectivity module grabbed the
        //connectivity state
        public override int callOrder => 2000;

        public override int visualizationBits => 4;

        public override void Initialize(bool isLoadedFromSavegame)
        {
            //go through all GameData and load the tier models matching our network
            List<ConnectivityNetworkTierConfig> gameDatas = GameData.instance.GetAssets<ConnectivityNetworkTierConfig>();
            foreach (ConnectivityNetworkTierConfig tier in gameDatas)
            {
                if (string.Equals(network.networkName, tier.network.networkName, StringComparison.OrdinalIgnoreCase))
                {
                    _tiers.Add(tier);
                }
            }

            ListPool<ConnectivityNetworkTierConfig>.Return(gameDatas);
            _tiers.Sort((x,y) => x.tier.CompareTo(y.tier));
            
            //create tile tiers clear array
            tileTiers = new byte[World.SizeIndex];
        }

        public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
            //sadly we don't know previous states because most of them are invalid at this point
            //thus we iterate over all registered vis states, capable of supporting a few thousand
            //and register a new state for each tier
            ulong[] arr = viz.GetMainVisualizationStates().ToArray();
            // Tier 0 is skipped because its states are the base states already registered.
            for (int i = 1; i < _tiers.Count; i++)
            {
                ConnectivityNetworkTierConfig tier = _tiers[i];
                foreach (ulong state in arr)
                {
                    //in theory we now have the complete state without tier bits and can get the prefab for
                    //this state, then retrieve the replacement if there is any and recalculate the state with the
                    //tier bits set
                    GameObject prefab = viz.GetVisualizationPrefab(state);
                    GameObject replacement;
                    if (tier.TryGetReplacement(prefab, out replacement))
                    {
                        prefab = replacement;
                    }
                    
                    //now set tier bits and register
                    ulong inputState = 0; //dont care about this as calls within this very same method never use it
                    ulong stateWithTierBits = _ApplyVisualizationState(state, i,ref inputState);
                    
                    viz.RegisterVisualizationPrefab(stateWithTierBits,prefab);
                }
            }
        }

        public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            return _ApplyVisualizationState(value, tileTiers[tile], ref additional);
        }

        /// <summary>
        /// resets tier of connectivity network
        /// </summary>
        /// <param name="tile"></param>
        public override void OnPreRemove(int tile)
        {
            // A removed tile, or a newly placed one, returns to tier 0 so no old tier carries
            // over.
            tileTiers[tile] = 0;
        }

        /// <summary>
        /// resets tier of connectivity network
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="connectivity"></param>
        /// <param name="owner"></param>
        public override void OnPrePlace(int tile, byte connectivity, IActor owner = null)
        {
            tileTiers[tile] = 0;
        }

        /// <summary>
        /// sets movement cost coefficient for this tile
        /// preconditions: layer is connectivity layer
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="layer"></param>
        /// <param name="currentCoeff"></param>
        public override void OnGetMovementCoefficient(int tile, byte layer, ref float currentCoeff)
        {
            // Only layer 0 is affected; other layers keep the coefficient they were given.
            if (layer == 0)
                currentCoeff = GetMovementCoefficient(GetTier(tile));
        }

        public override void Serialize(BinaryWriter writer)
        {
            Serializer.Serialize(writer,tileTiers);
        }

        public override void Deserialize(BinaryReader reader)
        {
            tileTiers = (byte[]) Serializer.Deserialize(reader);
        }
        #endregion
    }
}
