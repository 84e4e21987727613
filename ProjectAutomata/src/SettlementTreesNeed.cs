/*
 * A need that plants at most one tree. It first passes a roll against the settlement type's
 * plantTreeChance. It then shuffles the residential block tiles and creates the tree on the first
 * tile that is not blocked for building and has no resource node. The tile list from the urban
 * planner is returned to ListPool on every path after it is obtained.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "Trees", menuName = "Rise of Industry/Settlements/Needs/Trees")]
    public class SettlementTreesNeed : SettlementNeed
    {
        [FormerlySerializedAs("_tree")]
        [SerializeField, GameDataObjectProperty(typeof(ResourceNode), null)]
        public ResourceNode tree;
        
        public override void TryFulfill(Settlement settlement)
        {
            // This roll is separate from the need's own chance, so the two probabilities multiply.
            // Example: 0.5 and 0.4 give 0.2.
            if (World.instance.deterministicRandom.NextDouble() > settlement.type.plantTreeChance)
                return;

            List<int> residentialTiles = settlement.urbanPlanner.GetResidentialBlockTiles();
            if (residentialTiles.Count == 0)
            {
                ListPool<int>.Return(residentialTiles);
                return;
            }
            
            Utils.Shuffle(residentialTiles, true);
            
            foreach (int tile in residentialTiles)
            {
                if (World.instance.block.IsBlocked(tile, BlockReason.CantBuild))
                    continue;

                ResourceNode existingResourceNode = World.instance.resourceNodes.resourceNodes[tile];
                if (existingResourceNode)
                    continue;
                
                // Stops after the first tree is created. If no tile qualifies, nothing is planted.
                ResourceNode.Create(tree, tile);
                break;
            }
            
            ListPool<int>.Return(residentialTiles);
        }
    }
}
